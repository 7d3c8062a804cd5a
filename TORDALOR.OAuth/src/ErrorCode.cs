/*
 * Error codes whose lowercase member names become the error string when an ErrorResponse is
 * serialized.
 */
using System.Web;

namespace TORDALOR.OAuth
{
    public enum ErrorCode
    {
        /// <summary>
        /// Zero is the default, so an error left unset, as after the parameterless ErrorResponse
        /// constructor, reads none.
        /// </summary>
        none = 0,
        invalid_request = 1,
        invalid_client = 2,
        invalid_grant = 3,
        unauthorized_client = 4,
        unsupported_grant_type = 5,
        invalid_scope = 6,
        access_denied = 7,
        unsupported_response_type = 8,
        server_error = 9,
        temporarily_unavailable = 10
    }
}
