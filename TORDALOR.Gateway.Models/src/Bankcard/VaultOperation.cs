namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Different types of vault operations that can be performed
    /// All will be performed by token.
    /// </summary>
    public enum VaultOperation
    {
        /// <summary>
        /// Read operation
        /// </summary>
        Read,

        /// <summary>
        /// Update operations
        /// </summary>
        Update,

        /// <summary>
        /// Create operation
        /// </summary>
        Create
    }
}
