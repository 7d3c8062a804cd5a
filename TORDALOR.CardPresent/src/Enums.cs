using System.Diagnostics.CodeAnalysis;

namespace TORDALOR.CardPresent
{
    /// <summary>
    /// Container for card processing enumerables.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Defines acceptable Secure Vault operations.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public enum VaultOperations
        {
            /// <summary>
            /// The undefined operation.
            /// </summary>
            UNDEFINED,

            /// <summary>
            /// Creates the specified payment method.
            /// </summary>
            CREATE,

            /// <summary>
            /// Updates the specified payment method.
            /// </summary>
            UPDATE,

            /// <summary>
            /// Retrieves the payment method for the specified account
            /// </summary>
            RETRIEVE
        }
    }
}
