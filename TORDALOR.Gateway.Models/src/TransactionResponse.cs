/*
 * Wraps a raw JSON transaction body together with a numeric status code.
 */
using Newtonsoft.Json.Linq;

namespace TORDALOR.Gateway.Models
{
    public class TransactionResponse
    {
        public JObject TransactionContent { get; set; }

        public int TransactionStatusCode { get; set; }
    }
}
