/*
 * Performs every HTTP call the gateway services make. The verb wrappers serialize the model to
 * JSON and pass it to Send. Send builds a fresh HttpClient and signs the request with an HMAC over
 * the verb, the URL, a new nonce, the access token and the exact body string. It then adds the
 * authorization and optional context headers and sends the request. A success returns the reply
 * text, which the generic Send deserializes into the requested type; any failure becomes a
 * GatewayException carrying the status code and session id.
 */
using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Settlement;
using TORDALOR.Security.Cryptography;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TORDALOR.Gateway.Client
{
    internal static class HttpUtility
    {
        #region Get

        internal static async Task<T> GetAsync<T>(
            string url,
            string clientId,
            string clientKey,
            string accessToken,
            GatewayCredentials gatewayCredentials = null,
            TimeSpan? timeout = null)
        {
            return await Send<T>(url, HttpMethod.Get, null, null, clientId, clientKey, accessToken, gatewayCredentials, timeout);
        }

        #endregion

        #region Post

        internal static async Task<TResult> PostAsync<TRequest, TResult>(
            string url,
            TRequest model,
            SystemInfo systemInfo,
            string clientId,
            string clientKey,
            string accessToken,
            GatewayCredentials gatewayCredentials = null,
            TimeSpan? timeout = null)
        {
            var message = model.Serialize();
            return await Send<TResult>(url, HttpMethod.Post, message, systemInfo, clientId, clientKey, accessToken, gatewayCredentials, timeout);
        }

        internal static async Task PostAsync<TRequest>(
             string url,
             TRequest model,
             SystemInfo systemInfo,
             string clientId,
             string clientKey,
             string accessToken,
             GatewayCredentials gatewayCredentials = null,
             TimeSpan? timeout = null)
        {
            var message = model.Serialize();
            await Send(url, HttpMethod.Post, message, systemInfo, clientId, clientKey, accessToken, gatewayCredentials, timeout);
        }

        #endregion

        #region Put

        internal static async Task PutAsync<TRequest>(
             string url,
             TRequest model,
             SystemInfo systemInfo,
             string clientId,
             string clientKey,
             string accessToken,
             GatewayCredentials gatewayCredentials = null,
             TimeSpan? timeout = null)
        {
            var message = model.Serialize();
            await Send(url, HttpMethod.Put, message, systemInfo, clientId, clientKey, accessToken, gatewayCredentials, timeout);
        }

        #endregion

        #region Patch

        internal static async Task PatchAsync<T>(
             string url,
             T model,
             SystemInfo systemInfo,
             string clientId,
             string clientKey,
             string accessToken,
             GatewayCredentials gatewayCredentials = null,
             TimeSpan? timeout = null)
        {
            var content = model.Serialize();
            // The verb is created by name; its string form is 'PATCH', which is also what the HMAC
            // signs.
            await Send(url, new HttpMethod("PATCH"), content, systemInfo, clientId, clientKey, accessToken, gatewayCredentials, timeout);
        }

        #endregion

        #region Generic
        #region Serialization

        /// <summary>
        /// Null properties are omitted, so unset optional fields never reach the gateway, and the
        /// string signed is the same string that is sent.
        /// </summary>
        private static string Serialize<T>(this T model)
        {
            return JsonConvert.SerializeObject(model, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
        }

        #endregion
        #region Send

        private static async Task<T> Send<T>(
            string url,
            HttpMethod verb,
            string content,
            SystemInfo systemInfo,
            string clientId,
            string clientKey,
            string accessToken,
            GatewayCredentials gatewayCredentials = null,
            TimeSpan? timeout = null)
        {
            var reply = await Send(url, verb, content, systemInfo, clientId, clientKey, accessToken, gatewayCredentials, timeout);

            // A string result skips JSON parsing and returns the raw reply; any other type is
            // deserialized.
            if (typeof(T) == typeof(string))
            {
                return (T)(object)reply;
            }

            return JsonConvert.DeserializeObject<T>(reply);
        }

        private static async Task<string> Send(
            string url,
            HttpMethod verb,
            string content,
            SystemInfo systemInfo,
            string clientId,
            string clientKey,
            string accessToken,
            GatewayCredentials gatewayCredentials = null,
            TimeSpan? timeout = null)
        {
            // Each call creates and disposes its own client, so setting Timeout here affects only
            // this one request.
            using (var client = new HttpClient())
            {
                if (timeout != null)
                {
                    client.Timeout = timeout.Value;
                }

                using (var request = new HttpRequestMessage(verb, url))
                {
                    // A fresh GUID nonce for each request makes each signature differ even for
                    // identical calls; the same value goes in the Nonce header next to the HMAC it
                    // was signed into.
                    var nonce = Guid.NewGuid().ToString();
                    // The HMAC covers the full URL, including any reference path, so changing the
                    // URL after this line would no longer match the signature.
                    var hmac = ComputeHMAC(url, verb.ToString().ToUpper(), content, nonce, accessToken, clientKey);
                    // The bearer value is 'clientId:accessToken'; the client key is never sent and
                    // is only used to key the HMAC.
                    var authorization = string.Join(":", clientId, accessToken);

                    if (systemInfo != null)
                    {
                        request.Headers.Add("TORDALOR-SystemInfo", JsonConvert.SerializeObject(systemInfo));
                    }

                    if (gatewayCredentials != null)
                    {
                        request.Headers.Add("User", JsonConvert.SerializeObject(gatewayCredentials));

                        request.Headers.Add("TORDALOR-Merchant", JsonConvert.SerializeObject(gatewayCredentials));
                    }

                    request.Headers.Add("Nonce", nonce);
                    request.Headers.Add("HMAC", hmac);
                    request.Headers.Add("TORDALOR-Version", "2");
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authorization);

                    if (content != null)
                    {
                        request.Content = new StringContent(content, Encoding.UTF8, "application/json");
                    }

                    var response = await client.SendAsync(request);
                    var reply = await response.Content.ReadAsStringAsync();
                    // Read before the status check so that every exception below can carry the
                    // session id; it is null when the header is absent, and only the first value
                    // is kept.
                    var sessionId = response.Headers.Contains("TORDALOR-SESSION-ID") ? response.Headers.GetValues("TORDALOR-SESSION-ID").FirstOrDefault() : null;

                    if (response.IsSuccessStatusCode)
                    {
                        return reply;
                    }
                    // A 500 body is not parsed, so the raw reply, even an HTML page, becomes the
                    // exception message.
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        throw new GatewayException(response.StatusCode, reply, sessionId);
                    }

                    GatewayErrorResponse error = null;

                    // A body that is not valid JSON makes parsing throw, and that becomes an
                    // exception carrying the raw reply as its message.
                    try
                    {
                        error = JsonConvert.DeserializeObject<GatewayErrorResponse>(reply);
                    }
                    catch
                    {
                        throw new GatewayException(response.StatusCode, reply, sessionId);
                    }

                    // A structured error is raised only when the body parsed to an object whose
                    // errorCode is not 'None'. A JSON body with no errorCode still qualifies, with
                    // a null Code. A null parse result, or a code of 'None', falls through to the
                    // raw-message exception.
                    if (error != null && error.ErrorCode != "None")
                    {
                        throw new GatewayException(response.StatusCode, error.ErrorCode, error.ErrorDescription, sessionId);
                    }
                    throw new GatewayException(response.StatusCode, reply, sessionId);
                }
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// The parts are joined with no separators in the order verb, URL, nonce, token, body; a
        /// null body or token adds nothing, so a GET signs verb + URL + nonce + token.
        /// </summary>
        private static string ComputeHMAC(string url, string verb, string messageBody, string nonce, string accessToken, string privateKey)
        {
            return (verb + url + nonce + accessToken + messageBody).CreateHMAC(privateKey, HashType.SHA256);
        }
        #endregion
        #endregion
    }
}
