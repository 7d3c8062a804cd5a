/*
 * Maps the JSON error body of a failed gateway reply; HttpUtility treats an errorCode of "None" as
 * no error.
 */
using Newtonsoft.Json;

namespace TORDALOR.Gateway.Client
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GatewayErrorResponse
    {
        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty(PropertyName = "errorDescription")]
        public string ErrorDescription { get; set; }
    }
}
