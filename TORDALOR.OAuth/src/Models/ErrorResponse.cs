/*
 * Pairs an error code with an optional description and serializes both with Json.NET as an error
 * body.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Web;

namespace TORDALOR.OAuth.Models
{
    public class ErrorResponse
    {
        /// <summary>
        /// Writes the member name, for example invalid_grant, instead of its number 3.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ErrorCode Error { get; set; }

        /// <summary>
        /// When the description is null, the property is left out of the JSON entirely.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String ErrorDescription { get; set; }

        public ErrorResponse()
        {
        }

        public ErrorResponse(ErrorCode code, String description = null)
        {
            Error = code;
            ErrorDescription = description;
        }
    }
}
