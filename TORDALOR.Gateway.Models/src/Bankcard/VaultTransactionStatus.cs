/*
 * Outcome flag set by VaultResponse.FromXml after parsing a vault reply.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public enum VaultTransactionStatus
    {
        /// <summary>
        /// Default value; FromXml returns it on parse errors or empty results.
        /// </summary>
        Failure,
        Success
    }
}
