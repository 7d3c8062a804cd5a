namespace TORDALOR.Gateway.Models
{
    /// <summary>
    /// Exposes which decryptor handled the request's card data.
    /// </summary>
    public interface IDecryption
    {
        string DecryptorUsed { get; set; }
    }
}
