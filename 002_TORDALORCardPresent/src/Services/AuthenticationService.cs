/*
 * Supplies access tokens for the card-present service, caching them per gateway id in a list that
 * every instance shares. GetAccessTokenAsync returns a cached, unexpired token when one exists.
 * Otherwise it gets a new token by refresh or by merchant credentials, and both paths go through
 * GetToken. GetToken accepts only responses whose scopes include "cardpresent". A new token is
 * added to the cache, and null is returned when no token can be obtained.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TORDALOR.CardPresent.Settings;
using TORDALOR.OAuth;
using TORDALOR.OAuth.Client;
using TORDALOR.OAuth.Models;
using TORDALOR.CardPresent.Terminals.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TORDALOR.CardPresent.Services {
    internal class AuthenticationService : IAuthenticationService {

        private static List<AccessToken> cachedTokenCollection;
        private IOAuthService service;
        private ILogService logger;

        /// <summary>
        /// The static cache is created only on the first construction, so later instances reuse
        /// tokens stored by earlier ones.
        /// </summary>
        public AuthenticationService(IOAuthService service, ILogService logger) {
            if (cachedTokenCollection == null) {
                cachedTokenCollection = new List<AccessToken>();
            }

            this.service = service;
            this.logger = logger;
        }

        async Task<String> IAuthenticationService.GetAccessTokenAsync(ICredentials credentials) {

            // The cache is expected to hold at most one entry per gateway id, because
            // SingleOrDefault throws if two entries match.
            AccessToken cacheEntry = cachedTokenCollection.SingleOrDefault(i => i.GatewayId == credentials.GatewayId);
            AccessTokenResponse response = null;

            if (cacheEntry == null) {
                logger.LogDebug("No cached access token found.");
                response = await GetTokenUsingCredentials(credentials);
            }
            else {
                if (cacheEntry.IsExpired) {
                    logger.LogDebug("Access token is expired");
                    // The expired entry is removed before refreshing and never returned; a failed
                    // refresh falls back to a full credential request.
                    cachedTokenCollection.Remove(cacheEntry);

                    response = await GetTokenUsingRefresh(credentials, cacheEntry.RefreshToken) ?? await GetTokenUsingCredentials(credentials);
                    cacheEntry = null;
                }
                else {
                    logger.LogInfo("Access token found in the cache");
                }
            }

            if (response != null) {

                logger.LogDebug("Adding new access token to the cache.");

                cacheEntry = new AccessToken(credentials.GatewayId, response.Access_Token, response.Expires_In, response.Refresh_Token);
                cachedTokenCollection.Add(cacheEntry);
            }

            // Null here means the cache had no entry and neither request produced an accepted
            // response.
            return cacheEntry?.Token;
        }

        private async Task<AccessTokenResponse> GetTokenUsingCredentials(ICredentials credentials) {


            logger.LogInfo("Retrieving access token using merchant credentials");
            AccessTokenRequest request = AccessTokenRequest.CreateFromPasswordGrant(credentials.ClientId, credentials.GatewayId, credentials.GatewayKey);
            return await GetToken(request, credentials.ClientKey);
        }

        private async Task<AccessTokenResponse> GetTokenUsingRefresh(ICredentials credentials, string refreshToken) {

            logger.LogInfo("Refreshing access token");
            AccessTokenRequest request = AccessTokenRequest.CreateFromRefreshTokenGrant(credentials.ClientId, refreshToken);
            return await GetToken(request, credentials.ClientKey);
        }

        private async Task<AccessTokenResponse> GetToken(AccessTokenRequest request, string clientKey) {

            try {
                logger.LogDebug("Sending OAuth request");
                AccessTokenResponse response = await service.GetAccessTokenAsync(request, clientKey);
                logger.LogDebug("OAuth response received");

                if (response != null) {
                    logger.LogDebug("Access token received from the Authentication web service with scopes " + response.Scope);

                    // The scope is split on single spaces and matched exactly: "read cardpresent"
                    // passes, while "cardpresentx" or "read,cardpresent" does not.
                    string[] tokenScopes = response.Scope.Split(' ');

                    if (tokenScopes.Contains("cardpresent")) {
                        return response;
                    }
                    else {
                        logger.LogDebug("Access token received does not have the appropriate scope");
                        return null;
                    }
                }
            }
            catch (OAuthException ex) {
                logger.LogError("OAuthException: Status Code: {0}; {1}", ex.StatusCode, ex.ToString());
                return null;
            }

            // Reached only when the OAuth service returned a null response without throwing.
            logger.LogDebug("No access token received");
            return null;
        }

        /// <summary>
        /// The error handler marks every serialization error as handled, so Json.NET skips the
        /// failing member instead of throwing.
        /// </summary>
        static JsonSerializerSettings serializationSettings = new JsonSerializerSettings
        {
            Error = (sender, args) => {
                args.ErrorContext.Handled = true;
            }
        };

    }
}
