/*
 * System and caller details sent with a request. These are the source and customer ids, IP
 * settings, the client address, and a merchant-facing flag that carries no ModuleKey.
 */
using Newtonsoft.Json;
using TORDALOR.Gateway.DataAnnotations;

namespace TORDALOR.Gateway.Models
{
    public class SystemInfo : ILoggableRequest
    {
        [ModuleKey("SRC", ignoreIfZero: true)]
        public int SourceId { get; set; }

        /// <summary>
        /// The reverseBoolean flag is set because the property says Disable while the key IPR names
        /// the restriction itself.
        /// </summary>
        [ModuleKey("IPR", reverseBoolean: true)]
        public bool DisableIpRestriction { get; set; }

        [ModuleKey("EMAIL", reverseBoolean: true)]
        public bool DisableOrderConfirmation { get; set; }

        [ModuleKey("CUSTOMER_ID", ignoreIfZero: true)]
        public int CustomerId { get; set; }

        [ModuleKey("PAYER_ID", ignoreIfZero: true)]
        public int PayerId { get; set; }

        [ModuleKey("REMOTE_ADDR")]
        public string IpAddress { get; set; }
        public bool IsMerchantFacing { get; set; }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            // Logs a JSON string of the whole object rather than the object.
            return JsonConvert.SerializeObject(this);
        }
    }
}
