namespace TORDALOR.Gateway.Models
{
    /// <summary>
    /// Vault result, with Failure as the default value 0.
    /// </summary>
    public enum VaultTransactionStatus
    {
        Failure,
        Success
    }
}
