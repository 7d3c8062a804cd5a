/*
 * Sends HMAC-signed POST, PUT, GET and DELETE requests and turns their responses into typed
 * results or exceptions. Each sending method creates and disposes its own HttpClient and request,
 * draws a fresh nonce, signs the verb, URL, nonce and body with the private key, and sends the
 * signature in an HMAC Authorization header beside a Nonce header. Extra headers come from the
 * properties of an anonymous object. Responses are read through DeserializeAsync, which
 * deserializes JSON on success and otherwise throws.
 */
using Newtonsoft.Json;
using TORDALOR.Security.Cryptography;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace TORDALOR.OAuth.Client
{
    /// <summary>
    /// Provides common http functionality such as signing 
    /// requests under the HMAC scheme, sending requests 
    /// and deserializing incoming responses.
    /// </summary>
    internal static class HttpHelper
    {
        internal static async Task<T> PostAsync<T>(string url, string content, string contentType, string privateKey, object headers = null)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    // The nonce comes first because it is part of the signed string and must also
                    // go out in the Nonce header, so the server can rebuild the same string.
                    string nonce = GenerateNonce();
                    string hmac = ComputeHMAC(url, "POST", nonce, content, privateKey);

                    // Goes out as "Authorization: HMAC <signature>".
                    request.Headers.Authorization = new AuthenticationHeaderValue("HMAC", hmac);
                    request.Headers.Add("Nonce", nonce);
                    request.AddHeaders(headers);

                    // The same string that was signed is sent, encoded as UTF-8, with that charset
                    // added to the content type.
                    request.Content = new StringContent(content, Encoding.UTF8, contentType);
                    var response = await client.SendAsync(request);
                    // A non-success status throws from DeserializeAsync instead of returning a
                    // value.
                    return await response.DeserializeAsync<T>();
                }
            }
        }

        /// <summary>
        /// Same steps as PostAsync, with PUT as both the HTTP method and the signed verb.
        /// </summary>
        internal static async Task<T> PutAsync<T>(string url, string content, string contentType, string privateKey, object headers = null)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, url))
                {
                    string nonce = GenerateNonce();
                    string hmac = ComputeHMAC(url, "PUT", nonce, content, privateKey);

                    request.Headers.Authorization = new AuthenticationHeaderValue("HMAC", hmac);
                    request.Headers.Add("Nonce", nonce);
                    request.AddHeaders(headers);

                    request.Content = new StringContent(content, Encoding.UTF8, contentType);
                    var response = await client.SendAsync(request);
                    return await response.DeserializeAsync<T>();
                }
            }
        }

        internal static async Task<T> GetAsync<T>(string url, string privateKey, object headers = null)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    string nonce = GenerateNonce();
                    // A GET has no body, so null is signed; concatenation treats it as empty, so
                    // only the verb, URL and nonce are hashed.
                    string hmac = ComputeHMAC(url, "GET", nonce, null, privateKey);

                    request.Headers.Authorization = new AuthenticationHeaderValue("HMAC", hmac);
                    request.Headers.Add("Nonce", nonce);
                    request.AddHeaders(headers);

                    var response = await client.SendAsync(request);
                    // With no content the method returns default(T), for example null for a list
                    // type, and DeserializeAsync is not called.
                    if (response.Content != null)
                        return await response.DeserializeAsync<T>();
                    return default(T);
                }
            }
        }

        internal static async Task DeleteAsync(string url, string content, string privateKey, object headers = null)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, url))
                {
                    string nonce = GenerateNonce();
                    string hmac = ComputeHMAC(url, "DELETE", nonce, content, privateKey);

                    request.Headers.Authorization = new AuthenticationHeaderValue("HMAC", hmac);
                    request.Headers.Add("Nonce", nonce);
                    request.AddHeaders(headers);

                    // A null body is sent with no content and signed as empty; otherwise it is
                    // sent as form-urlencoded.
                    if (content != null)
                        request.Content = new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded");

                    // The response is read only for its status, so a failed delete raises an OAuthException.
                    var response = await client.SendAsync(request);
                    // A successful delete returns without reading the body.
                    if (!response.IsSuccessStatusCode)
                        await response.DeserializeAsync<object>();
                }
            }
        }

        private static void AddHeaders(this HttpRequestMessage request, dynamic headers)
        {
            if (headers == null)
                return;

            // Each public property of the anonymous object becomes one header named exactly as the
            // property, e.g. X_TORDALOR_CLIENT_ID keeps its underscores.
            foreach (var prop in ((IEnumerable)headers.GetType().GetProperties()))
            {
                var p = (System.Reflection.PropertyInfo)prop;
                // Each value is sent as its ToString text.
                request.Headers.Add(p.Name, p.GetValue(headers).ToString());
            }
        }

        private static async Task<T> DeserializeAsync<T>(this HttpResponseMessage response)
        {
            // The body is read before the status is checked, so it serves both success
            // deserialization and error messages.
            string rawValue = await response.Content.ReadAsStringAsync();
            // The session header is optional; without it, the SessionId of any exception thrown
            // below is null.
            string sessionId = response.Headers.Contains("TORDALOR-SESSION-ID") ? response.Headers.GetValues("TORDALOR-SESSION-ID").FirstOrDefault() : null;

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(rawValue);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                // we can't deserialize this because it does not return json
                throw new OAuthException(response.StatusCode, rawValue, sessionId);
            }
            else // all other types of errors should return this
            {
                ErrorResponse errorResponse;
                try
                {
                    // The error_description key is renamed to match the ErrorDescription property,
                    // e.g. {"error":"invalid_client","error_description":"x"} gives Error
                    // "invalid_client" and ErrorDescription "x".
                    errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(rawValue.Replace("error_description", "ErrorDescription"));
                }
                catch
                {
                    // something odd happened
                    throw new System.Exception(rawValue);
                }
                // An Error of "none", or a body that deserializes to null such as an empty string,
                // leads to an exception carrying only the status and session id.
                if (errorResponse != null && errorResponse.Error != "none")
                {
                    throw new OAuthException(response.StatusCode, errorResponse.Error.ToString(), errorResponse.ErrorDescription, sessionId);
                }
                else
                {
                    throw new OAuthException(response.StatusCode, null, sessionId);
                }
            }
        }

        /// <summary>
        /// A new GUID string for each request, 36 characters with hyphens, so each call signs a
        /// different nonce.
        /// </summary>
        private static string GenerateNonce()
        {
            return Guid.NewGuid().ToString();
        }

        private static string ComputeHMAC(string url, string verb, string nonce, string messageBody, string privateKey)
        {
            // E.g. a PUT to url u with nonce n and body b hashes "PUT"+u+n+b; the URL is signed
            // exactly as passed, query string included.
            string hashString = verb + url + nonce + messageBody;
            // Keyed with the caller's private key using SHA-256.
            return HmacExtensions.CreateHMAC(hashString, privateKey, HashType.SHA256);
        }
    }
}
