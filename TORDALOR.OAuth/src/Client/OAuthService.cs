using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using Newtonsoft.Json;

namespace TORDALOR.OAuth.Client
{
    using TORDALOR.OAuth.Models;

    public class OAuthService : IOAuthService
    {
        private string tokenUrl;
        private string oAuthUrl;
        private string clientId;
        private string privateKey;

        public OAuthService(string oAuthUrl, string clientId, string privateKey)
        {
            // Trailing and leading slashes are stripped so the paths appended below never produce
            // a double slash.
            this.oAuthUrl = oAuthUrl.Trim('/');
            this.tokenUrl = this.oAuthUrl + "/Tokens";
            this.clientId = clientId;
            this.privateKey = privateKey;
        }

        /// <summary>
        /// Acquires a new access token from the configured OAuth server using the specified credentials and request options.
        /// </summary>
        public async Task<AccessTokenResponse> GetAccessTokenAsync(AccessTokenRequest request, string privateKey = null)
        {
            // The key passed in signs this one request only; it does not replace the configured
            // key.
            privateKey = privateKey ?? this.privateKey;
            // A client id already set on the request is kept; the configured one only fills a
            // null.
            request.Client_ID = request.Client_ID ?? clientId;
            var content = UrlEncode(request);
            return await HttpHelper.PostAsync<AccessTokenResponse>(tokenUrl, content, "application/x-www-form-urlencoded", privateKey);
        }

        /// <summary>
        /// Gets the details about an access token.
        /// </summary>
        /// <typeparam name="T">The type to deserialize the context to.</typeparam>
        /// <param name="accessToken">The access token to get the details for.</param>
        public async Task<AccessTokenInfo<T>> GetAccessTokenDetails<T>(string accessToken)
        {
            // The token is escaped, so characters such as '/' or '?' in it stay in its path segment.
            var url = string.Join("/", tokenUrl, Uri.EscapeDataString(accessToken));
            return await HttpHelper.GetAsync<AccessTokenInfo<T>>(url, this.privateKey, new { X_TORDALOR_CLIENT_ID = clientId });
        }

        /// <summary>
        /// Disables all access tokens associated with a user.
        /// </summary>
        /// <param name="username">The username to disable tokens for.</param>
        public async Task DisableTokensAsync(string username)
        {
            // The username is escaped, so '&' or '#' in it stay in its query value.
            var url = tokenUrl + "?username=" + Uri.EscapeDataString(username);
            await HttpHelper.DeleteAsync(url, null, this.privateKey, new { X_TORDALOR_CLIENT_ID = clientId });
        }

        /// <summary>
        /// Gets a list of supported scopes from an OAuth server.
        /// </summary>
        public async Task<List<Scope>> GetScopesAsync()
        {
            string url = oAuthUrl + "/Scopes";
            return await HttpHelper.GetAsync<List<Scope>>(url, this.privateKey, new { X_TORDALOR_CLIENT_ID = this.clientId });
        }

        /// <summary>
        /// Gets a list of supported user types from an OAuth server.
        /// </summary>
        public async Task<List<UserTypeDescription>> GetUserTypes()
        {
            string url = oAuthUrl + "/UserTypes";
            return await HttpHelper.GetAsync<List<UserTypeDescription>>(url, this.privateKey, new { X_TORDALOR_CLIENT_ID = this.clientId });
        }

        /// <summary>
        /// Gets information for a given client.
        /// </summary>
        public async Task<Client> GetClientInfoAsync(string id)
        {
            string url = oAuthUrl + "/Clients/" + id + "/";

            try
            {
                return await HttpHelper.GetAsync<Client>(url, privateKey, new { X_TORDALOR_CLIENT_ID = clientId });
            }
            catch(OAuthException ex)
            {
                // A missing client is reported as null instead of an exception; every other
                // failure is rethrown unchanged.
                if (ex.StatusCode == HttpStatusCode.NotFound)
                    return null;

                throw;
            }
        }

        /// <summary>
        /// Updates an existing client.
        /// </summary>
        public async Task<Client> UpdateClientInfoAsync(Client client)
        {
            // The trailing slash is part of the URL, and so of the signed string, and matches
            // GetClientInfoAsync.
            string url = oAuthUrl + "/Clients/" + client.ClientId + "/";
            string content = JsonConvert.SerializeObject(client);
            return await HttpHelper.PutAsync<Client>(url, content, "application/json", privateKey, new { X_TORDALOR_CLIENT_ID = clientId });
        }

        private static string UrlEncode(AccessTokenRequest request)
        {
            // Every public property is sent under its lowercased name, e.g. Client_ID becomes
            // client_id; null properties are left out entirely.
            var props = typeof(AccessTokenRequest).GetProperties();
            List<string> content = new List<string>();
            foreach (var p in props)
            {
                var value = p.GetValue(request);
                if (value != null)
                    content.Add(string.Format("{0}={1}", p.Name.ToLower(), Uri.EscapeDataString(value.ToString())));
            }
            // With no non-null properties the body is an empty string, which is also what gets
            // signed.
            return string.Join("&", content);
        }
    }

    public interface IOAuthService
    {
       Task<AccessTokenResponse> GetAccessTokenAsync(AccessTokenRequest request, string privateKey = null);
       Task<AccessTokenInfo<T>> GetAccessTokenDetails<T>(string accessToken);
       Task DisableTokensAsync(string username);
       Task<List<Scope>> GetScopesAsync();
       Task<List<UserTypeDescription>> GetUserTypes();
       Task<Client> GetClientInfoAsync(string id);
       Task<Client> UpdateClientInfoAsync(Client client);
    }
}
