/*
 * Result of decrypting card information, serialized with Newtonsoft.Json in the JsonProperty Order
 * 1 through 8. EmvError and Reference are left out of the JSON when null. IsOfflineDecline is a
 * non-nullable bool, so it is always written.
 */
using Newtonsoft.Json;

namespace TORDALOR.Gateway.Models.Bankcard
{
    public class DecryptedCardInfoResponse
    {
        [JsonProperty(Order = 1)]
        public string DeviceType { get; set; }
        [JsonProperty(Order = 2)]
        public string MaskedNumber { get; set; }
        [JsonProperty(Order = 3)]
        public string Expiration { get; set; }
        [JsonProperty(Order = 4)]
        public string CardHolderName { get; set; }
        [JsonProperty(Order = 5)]
        public string Brand { get; set; }
        [JsonProperty(Order = 6, NullValueHandling = NullValueHandling.Ignore)]
        public EMVError EmvError { get; set; }
        [JsonProperty(Order = 7, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsOfflineDecline { get; set; }
        [JsonProperty(Order = 8, NullValueHandling = NullValueHandling.Ignore)]
        public string Reference { get; set; }
    }
}
