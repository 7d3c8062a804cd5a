/*
 * Virtual check processing result. It extends ProcessingResult with authentication, risk,
 * disclosure and order-number fields, and vault and recurring responses, serialized at
 * JsonProperty Order 10 to 15. VaultResponse and RecurringResponse are left out of the JSON when
 * null.
 */
namespace TORDALOR.Gateway.Models.VirtualCheck
{
    using Newtonsoft.Json;

    public class VirtualCheckResult : ProcessingResult
    {
        [JsonProperty(Order = 10)]
        public string AuthenticationCode { get; set; }

        [JsonProperty(Order = 11)]
        public string RiskCode { get; set; }

        [JsonProperty(Order = 12)]
        public string AuthenticationDisclosure { get; set; }

        [JsonProperty(Order = 13)]
        public string OrderNumber { get; set; }

        [JsonProperty(Order = 14, NullValueHandling = NullValueHandling.Ignore)]
        public VaultResponse VaultResponse { get; set; }

        [JsonProperty(Order = 15, NullValueHandling = NullValueHandling.Ignore)]
        public RecurringResponse RecurringResponse { get; set; }
    }
}
