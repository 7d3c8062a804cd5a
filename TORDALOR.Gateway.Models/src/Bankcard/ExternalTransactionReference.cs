/*
 * Wraps a single reference string for an external transaction.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public class ExternalTransactionReference
    {
        public string Reference { get; set; }
    }
}
