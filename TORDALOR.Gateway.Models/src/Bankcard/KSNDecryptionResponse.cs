/*
 * Implements IKSNDecryptionResponse with the decrypted tag string and the decryptor used.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public class KSNDecryptionResponse : IKSNDecryptionResponse
    {
        ///<inheritdoc/>
        public string DecryptedTags { get; set; }

        ///<inheritdoc/>
        public string DecryptorUsed { get; set; }
    }
}
