/*
 * Pairs a KSN data string with a Decryptor string.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public class DecryptedKSNData
    {
        public string KSNData { get; set; }
        public string Decryptor { get; set; }
    }
}
