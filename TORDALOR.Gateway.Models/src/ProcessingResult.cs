/*
 * Result shape returned to callers. JSON Order fixes the emitted field sequence as Status,
 * Reference, Message, Code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TORDALOR.Gateway.Models
{
    public class ProcessingResult
    {
        /// <summary>
        /// StringEnumConverter writes the status as its enum name rather than its number.
        /// </summary>
        [JsonProperty(Order = 0)]
        [JsonConverter(typeof(StringEnumConverter))]
        public TransactionStatus Status { get; set; }

        [JsonProperty(Order = 1)]
        public string Reference { get; set; }

        [JsonProperty(Order = 2)]
        public string Message { get; set; }

        [JsonProperty(Order = 3)]
        public string Code { get; set; }
    }
}
