/*
 * Models a token endpoint request and offers one factory per grant type, each setting only the
 * fields that grant uses and leaving the rest null. Grant_Type and Client_ID are marked required
 * for DataAnnotations validation, and Grant_Type is serialized as its enum name through
 * StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace TORDALOR.OAuth.Models
{
    public enum GrantType
    {
        /// <summary>
        /// authorization_code starts at 1, so the other members run from 2 to 5, and a default
        /// GrantType value of 0 matches no member.
        /// </summary>
        authorization_code = 1,
        password,
        refresh_token,
        client_credentials,
        user_identity
    }

    public class AccessTokenRequest
    {
        /// <summary>
        /// Nullable, so a missing grant type stays null and fails the Required check instead of
        /// defaulting to 0.
        /// </summary>
        [Required]
        [JsonConverter(typeof(StringEnumConverter))]
        public GrantType? Grant_Type { get; set; }
        public string Code { get; set; }
        public string Redirect_Uri { get; set; }
        [Required]
        public string Client_ID { get; set; }
        public string Refresh_Token { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Only the user_identity factory sets this.
        /// </summary>
        public string Identity { get; set; }

        public static AccessTokenRequest CreateFromPasswordGrant(string clientId,
            string userName,
            string password)
        {
            return new AccessTokenRequest
            {
                Grant_Type = GrantType.password,
                Client_ID = clientId,
                Username = userName,
                Password = password
            };
        }

        public static AccessTokenRequest CreateFromUserIdentityGrant(string clientId,
            string userIdentity)
        {
            return new AccessTokenRequest
            {
                Grant_Type = GrantType.user_identity,
                Client_ID = clientId,
                Identity = userIdentity
            };
        }

        public static AccessTokenRequest CreateFromAuthorizationGrant(string clientId,
            string redirectUri,
            string authorizationCode)
        {
            return new AccessTokenRequest
            {
                Grant_Type = GrantType.authorization_code,
                Client_ID = clientId,
                Code = authorizationCode,
                Redirect_Uri = redirectUri
            };
        }

        public static AccessTokenRequest CreateFromRefreshTokenGrant(string clientId,
            string refreshToken)
        {
            return new AccessTokenRequest
            {
                Grant_Type = GrantType.refresh_token,
                Client_ID = clientId,
                Refresh_Token = refreshToken
            };
        }

        /// <summary>
        /// Sets only the grant type and client id; it carries no secret or user fields.
        /// </summary>
        public static AccessTokenRequest CreateFromClientCredentialsGrant(string clientId)
        {
            return new AccessTokenRequest
            {
                Grant_Type = GrantType.client_credentials,
                Client_ID = clientId
            };
        }


    }
}
