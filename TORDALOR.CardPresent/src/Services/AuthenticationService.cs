/*
 * Gets OAuth access tokens for a client and gateway pair and caches them in a static list that
 * every instance shares. GetAccessTokenAsync first checks the credentials. It then looks up the
 * cached entry for the pair and returns it while it is unexpired. Otherwise it tries a refresh
 * grant, falls back to a password grant, and caches any token obtained. GetToken sends each
 * request through IOAuthService and keeps a response only if its scopes include cardpresent. An
 * OAuthException is logged and turned into a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Settings;
using TORDALOR.OAuth.Client;
using TORDALOR.OAuth.Models;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// A cached token with a locally computed expiry, plus the ids used to find it again.
    /// </summary>
    internal class AccessToken
    {
        /// <summary>
        /// Seconds taken off the server lifetime, so the token counts as expired before the server
        /// rejects it; Expires_In 3600 gives an expiry 3570 seconds from creation.
        /// </summary>
        private const int BUFFER = 30;
        private DateTime expiration;

        internal string ClientId { get; private set; }
        internal string GatewayId { get; private set; }
        internal string Token { get; private set; }
        internal string RefreshToken { get; private set; }
        /// <summary>
        /// Compares against local time, so the token is treated as expired from the expiry instant
        /// onward.
        /// </summary>
        internal bool IsExpired => this.expiration <= DateTime.Now;

        internal AccessToken(string clientId, string gatewayId, string token, int expires, string refreshToken)
        {
            this.ClientId = clientId;
            this.GatewayId = gatewayId;
            this.Token = token;
            this.RefreshToken = refreshToken;
            // A lifetime under 30 seconds puts the expiry in the past; for example, 20 gives now
            // minus 10 seconds, so the token is expired on its next lookup.
            this.expiration = DateTime.Now.AddSeconds(expires - BUFFER);
        }
    }

    internal class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Static, so tokens outlive any one service instance; the lookup uses SingleOrDefault,
        /// which throws if two entries share a gateway and client id, so an expired entry is
        /// removed before a replacement is added.
        /// </summary>
        private static List<AccessToken> cachedTokenCollection;
        private IOAuthService service;
        private ILogger logger;

        private static JsonSerializerSettings serializationSettings = new JsonSerializerSettings
        {
            Error = (sender, args) =>
            {
                args.ErrorContext.Handled = true;
            }
        };

        public AuthenticationService(IOAuthService service, ILogger logger)
        {
            // The first constructor call creates the list; later instances reuse it.
            if (cachedTokenCollection == null)
                cachedTokenCollection = new List<AccessToken>();

            this.service = service;
            this.logger = logger;
        }

        /// <summary>
        /// Returns the token string, or null when no cached token is valid and neither grant yields
        /// a token with the cardpresent scope.
        /// </summary>
        async Task<String> IAuthenticationService.GetAccessTokenAsync(ICredentials credentials)
        {
            if (!credentials.IsValid)
            {
                throw new Exception(string.Format("Client and/or merchant credentials have not been set: ClientID={0}, ClientKey={1}, GatewayId={2}, GatewayKey={3}",
                    credentials.ClientId.ToMask("2:2"),
                    credentials.ClientKey.ToMask("1:1"),
                    credentials.GatewayId.ToMask("2:2"),
                    credentials.GatewayKey.ToMask("2:2")));
            }

            // An entry matches only when both the gateway id and the client id are equal.
            AccessToken cachedToken = cachedTokenCollection.SingleOrDefault(i => i.GatewayId == credentials.GatewayId && i.ClientId == credentials.ClientId);
            AccessTokenResponse accessToken = null;

            if (cachedToken == null)
            {
                this.logger.LogDebug("No cached access token found.");
                accessToken = await this.GetTokenUsingCredentials(credentials);
            }
            else if (cachedToken.IsExpired)
            {
                this.logger.LogDebug("Access token is expired");
                // The expired token is never returned; a failed refresh falls back to the credentials.
                cachedTokenCollection.Remove(cachedToken);
                // A null refresh result, from a missing scope, empty response or OAuthException,
                // triggers a fresh password grant.
                accessToken = await this.GetTokenUsingRefresh(credentials, cachedToken.RefreshToken) ?? await this.GetTokenUsingCredentials(credentials);
                // Clearing the reference keeps the expired token from being returned if both
                // requests fail; the pair then has no cache entry, so the next call starts with
                // the credentials.
                cachedToken = null;
            }
            else
            {
                // A valid cached token is returned without any network call.
                this.logger.LogInfo("Access token found in the cache");
            }

            // Non-null only when a request was just made and succeeded.
            if (accessToken != null)
            {
                this.logger.LogDebug("Adding new access token to the cache.");
                // Expires_In is read as seconds and shortened by the buffer inside AccessToken.
                cachedToken = new AccessToken(credentials.ClientId, credentials.GatewayId, accessToken.Access_Token, accessToken.Expires_In, accessToken.Refresh_Token);
                cachedTokenCollection.Add(cachedToken);
            }
            return cachedToken?.Token;
        }

        private async Task<AccessTokenResponse> GetTokenUsingCredentials(ICredentials credentials)
        {
            this.logger.LogInfo("Retrieving access token using merchant credentials");
            // The password grant sends the client id, gateway id and gateway key; the client key
            // goes separately to the OAuth service call.
            var request = AccessTokenRequest.CreateFromPasswordGrant(credentials.ClientId, credentials.GatewayId, credentials.GatewayKey);
            return await this.GetToken(request, credentials.ClientKey);
        }

        private async Task<AccessTokenResponse> GetTokenUsingRefresh(ICredentials credentials, string refreshToken)
        {
            this.logger.LogInfo("Refreshing access token");
            // The refresh grant needs only the client id and the stored refresh token.
            var request = AccessTokenRequest.CreateFromRefreshTokenGrant(credentials.ClientId, refreshToken);
            return await this.GetToken(request, credentials.ClientKey);
        }

        /// <summary>
        /// Only OAuthException is caught; any other exception from the service reaches the caller.
        /// </summary>
        private async Task<AccessTokenResponse> GetToken(AccessTokenRequest request, string clientKey)
        {
            try
            {
                this.logger.LogDebug("Sending OAuth request");

                AccessTokenResponse token = await this.service.GetAccessTokenAsync(request, clientKey);

                this.logger.LogDebug("OAuth response received");

                if (token != null)
                {
                    this.logger.LogDebug("Access token received from the Authentication web service with scopes " + token.Scope);

                    // Scopes are space separated and matched as whole elements; for example,
                    // "payments cardpresent" matches on its second element.
                    var scopes = token.Scope.Split(' ');
                    if (scopes.Contains("cardpresent"))
                    {
                        return token;
                    }

                    this.logger.LogDebug("Access token received does not have the appropriate scope");
                }
                else
                {
                    this.logger.LogDebug("No access token received");
                }
            }
            catch (OAuthException ex)
            {
                // The status code is logged along with the full exception text.
                this.logger.LogError("OAuthException: Status Code: {0}; {1}", ex.StatusCode, ex.ToString());
            }

            return null;
        }
    }
}
