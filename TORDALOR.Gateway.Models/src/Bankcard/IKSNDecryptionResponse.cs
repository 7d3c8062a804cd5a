namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Decrypted tag string and the decryptor name from a KSN-based decryption.
    /// </summary>
    public interface IKSNDecryptionResponse
    {
        string DecryptedTags { get; }
        string DecryptorUsed { get; }
    }
}
