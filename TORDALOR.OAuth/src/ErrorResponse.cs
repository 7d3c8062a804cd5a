/*
 * Carries an error code and optional description; a null description is left out of serialized
 * JSON, and HttpHelper parses error bodies into it.
 */
using Newtonsoft.Json;

namespace TORDALOR.OAuth
{
    public class ErrorResponse
    {
        public string Error { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorDescription { get; set; }

        public ErrorResponse()
        {

        }

        public ErrorResponse(string code, string description = null)
        {
            Error = code;
            ErrorDescription = description;
        }
        
    }
}
