// Plain stand-in for the authentication (OAuth) service: POST .../Tokens with a password or
// refresh-token grant, form-encoded, answers an access token with scope "cardpresent" for
// non-empty credentials and an OAuth error otherwise. It does not check request signatures.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace StandIns
{
    public class AuthenticationStandIn : LoopbackHttpServer
    {
        /// <summary>
        /// Issued access tokens and refresh tokens, each with the user it was issued to.
        /// </summary>
        readonly ConcurrentDictionary<string, string> accessTokens = new ConcurrentDictionary<string, string>(), refreshTokens = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The user names that tokens were asked for, in order.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public AuthenticationStandIn(int port) : base(port) { }

        public bool IsIssued(string accessToken) => accessToken != null && accessTokens.ContainsKey(accessToken);

        static Tuple<int, string> Error(string code, string description) =>
            Tuple.Create(400, JsonConvert.SerializeObject(new Dictionary<string, string> { ["error"] = code, ["error_description"] = description }));

        protected override Tuple<int, string> Handle(string method, string path, string authorization, string body)
        {
            if (method != "POST" || !path.EndsWith("/Tokens"))
                return Tuple.Create(404, (string)null);

            var form = HttpUtility.ParseQueryString(body);
            if (string.IsNullOrEmpty(form["client_id"]))
                return Error("invalid_client", "client_id is required");

            string user;
            switch (form["grant_type"])
            {
                case "password":
                    user = form["username"];
                    Requests.Enqueue(user ?? "");
                    if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(form["password"]))
                        return Error("invalid_grant", "The user name and password are required");
                    break;
                case "refresh_token":
                    if (form["refresh_token"] == null || !refreshTokens.TryRemove(form["refresh_token"], out user))
                        return Error("invalid_grant", "Unknown refresh token");
                    Requests.Enqueue(user);
                    break;
                default:
                    return Error("unsupported_grant_type", "Only password and refresh_token grants are served");
            }

            Console.WriteLine($"AuthenticationStandIn: token issued to {user}");
            var accessToken = Guid.NewGuid().ToString("N");
            var refreshToken = Guid.NewGuid().ToString("N");
            accessTokens[accessToken] = user;
            refreshTokens[refreshToken] = user;
            return Tuple.Create(200, JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["refresh_token"] = refreshToken,
                ["expires_in"] = 3600,
                ["token_type"] = "Bearer",
                ["scope"] = "cardpresent"
            }));
        }
    }
}
