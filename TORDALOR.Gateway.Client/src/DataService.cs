/*
 * Gives generic GET, POST, PUT and PATCH access to any path under the gateway's Data endpoint.
 * Each method joins the caller's relative path to the stored base and hands off to HttpUtility
 * with no system info. Callers choose the path and the result type.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TORDALOR.Gateway.Client
{
    public class DataService
    {
        private string dataUrl;

        private string clientId;
        private string clientKey;

        internal DataService(string gatewayUrl, string clientId, string clientKey)
        {
            // Ends in '/' so that relative paths can be appended directly.
            dataUrl = $@"{gatewayUrl}/Data/";

            this.clientId = clientId;
            this.clientKey = clientKey;
        }

        public async Task<T> GetAsync<T>(string url, string accessToken, GatewayCredentials gatewayCredentials = null)
        {
            // Leading slashes are stripped, so '/Merchants' and 'Merchants' both resolve to
            // '{gateway}/Data/Merchants' with no double slash; a null path throws here before any
            // request is made.
            url = dataUrl + url.TrimStart('/');
            return await HttpUtility.GetAsync<T>(url, clientId, clientKey, accessToken, gatewayCredentials);
        }

        public async Task<T> PostAsync<T>(string url, string accessToken, object content, GatewayCredentials gatewayCredentials = null)
        {
            url = dataUrl + url.TrimStart('/');
            return await HttpUtility.PostAsync<object, T>(url, content, null, clientId, clientKey, accessToken, gatewayCredentials);
        }

        /// <summary>
        /// Sends the same request as the generic overload but discards the reply body; errors still
        /// surface as GatewayException.
        /// </summary>
        public async Task PostAsync(string url, string accessToken, object content, GatewayCredentials gatewayCredentials = null)
        {
            url = dataUrl + url.TrimStart('/');
            await HttpUtility.PostAsync(url, content, null, clientId, clientKey, accessToken, gatewayCredentials);
        }

        public async Task PutAsync(string url, string accessToken, object content, GatewayCredentials gatewayCredentials = null)
        {
            url = dataUrl + url.TrimStart('/');
            await HttpUtility.PutAsync(url, content, null, clientId, clientKey, accessToken, gatewayCredentials);
        }

        public async Task PatchAsync(string url, string accessToken, object content, GatewayCredentials gatewayCredentials = null)
        {
            url = dataUrl + url.TrimStart('/');
            await HttpUtility.PatchAsync(url, content, null, clientId, clientKey, accessToken, gatewayCredentials);
        }
    }
}
