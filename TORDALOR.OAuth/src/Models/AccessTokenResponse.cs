/*
 * Shapes a token endpoint reply with snake_case property names and a fixed Bearer token type.
 */
using System.Collections.Generic;

namespace TORDALOR.OAuth.Models
{
    public class AccessTokenResponse
    {
        public string Access_Token { get; set; }
        public int Expires_In { get; set; }
        public string Refresh_Token { get; set; }
        public string Token_Type => "Bearer";
        public string Scope { get; set; }

        public AccessTokenResponse(string accessToken, string refreshToken, int expiresIn, IEnumerable<string> scopes)
        {
            Access_Token = accessToken;
            Refresh_Token = refreshToken;
            Expires_In = expiresIn;
            // Scopes are joined with single spaces, e.g. ["read","write"] becomes "read write";
            // null scopes leave Scope null.
            Scope = scopes != null ? string.Join(" ", scopes) : null;
        }
    }
}
