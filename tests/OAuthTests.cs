/*
 * Checks the OAuth client against a Loopback server. It covers how a password-grant token request
 * is form-encoded, addressed and HMAC-signed, and how an error status with a session header
 * becomes an OAuthException. It also checks how token and user-name values are escaped into the
 * URL.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using TORDALOR.OAuth.Client;
using TORDALOR.OAuth.Models;
using TORDALOR.Security.Cryptography;
using Xunit;

namespace TORDALOR.Tests
{
    public class OAuthTests
    {
        [Fact]
        public async Task TokenRequestIsFormEncodedAndSigned()
        {
            using (var server = new Loopback())
            {
                server.Reply = "{\"access_token\":\"T1\",\"refresh_token\":\"R1\",\"expires_in\":600,\"scope\":\"cardpresent\"}";
                var service = new OAuthService(server.Url, "client-1", "private-key");

                var token = await service.GetAccessTokenAsync(AccessTokenRequest.CreateFromPasswordGrant(null, "user@x", "p&ss w"));

                Assert.Equal("T1", token.Access_Token);
                Assert.Equal("cardpresent", token.Scope);
                // Reserved characters are percent-escaped in the form body: @ becomes %40, &
                // becomes %26 and the space becomes %20 rather than +.
                Assert.Equal("grant_type=password&client_id=client-1&username=user%40x&password=p%26ss%20w", server.LastBody);
                var url = server.Url.TrimEnd('/') + "/Tokens";
                Assert.Equal(url, server.LastUrl);
                var nonce = server.LastHeaders["Nonce"];
                // The expected signature is rebuilt from the method, the full URL, the Nonce
                // header the client sent and the body, keyed with the private key. Any change in
                // that order or content makes the Authorization header differ.
                var signature = ("POST" + url + nonce + server.LastBody).CreateHMAC("private-key", HashType.SHA256);
                Assert.Equal("HMAC " + signature, server.LastHeaders["Authorization"]);
            }
        }

        [Fact]
        public async Task ErrorReplyBecomesOAuthException()
        {
            using (var server = new Loopback())
            {
                server.Status = 400;
                server.SessionId = "S-9";
                server.Reply = "{\"error\":\"invalid_grant\",\"error_description\":\"bad password\"}";
                var service = new OAuthService(server.Url, "client-1", "private-key");

                var ex = await Assert.ThrowsAsync<OAuthException>(() => service.GetAccessTokenAsync(AccessTokenRequest.CreateFromPasswordGrant(null, "u", "p")));

                // The status code, the error code and description parsed from the JSON body, and
                // the session header all have to reach the exception.
                Assert.Equal(HttpStatusCode.BadRequest, ex.StatusCode);
                Assert.Equal("invalid_grant", ex.Error.Code);
                Assert.Equal("bad password", ex.Error.Description);
                Assert.Equal("S-9", ex.SessionId);
            }
        }

        [Fact]
        public async Task TokenAndUserNameStayInTheirPlaceAndAFailedDeleteThrows()
        {
            using (var server = new Loopback())
            {
                var service = new OAuthService(server.Url, "client-1", "private-key");

                await service.GetAccessTokenDetails<object>("a/b?c");
                // The token is placed in the path as one segment, so / and ? are escaped rather
                // than adding a path level or starting a query.
                Assert.Equal(server.Url + "Tokens/a%2Fb%3Fc", server.LastUrl);
                await service.DisableTokensAsync("x&y#z");
                // The user name is placed in the query, with & and # escaped so they neither add a
                // parameter nor start a fragment.
                Assert.Equal(server.Url + "Tokens?username=x%26y%23z", server.LastUrl);

                server.Status = 404;
                server.Reply = "{\"error\":\"invalid_request\"}";
                // A failing delete must throw with the reply's status rather than return quietly.
                Assert.Equal(HttpStatusCode.NotFound, (await Assert.ThrowsAsync<OAuthException>(() => service.DisableTokensAsync("u"))).StatusCode);
            }
        }
    }
}
