namespace TORDALOR.Gateway.Models
{
    /// <summary>
    /// Vault actions: read, update or create a stored entry.
    /// </summary>
    public enum VaultOperation
    {
        Read,
        Update,
        Create
    }
}
