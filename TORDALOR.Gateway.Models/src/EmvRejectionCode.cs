namespace TORDALOR.Gateway.Models
{
    /// <summary>
    /// Reasons an EMV transaction was rejected, from customer void to chip decline.
    /// </summary>
    public enum EmvRejectionCode
    {
        VoidedByCustomer,
        Incomplete,
        PosConfirmationMissing,
        PosPartialReversal,
        ChipCardRemoved,
        ChipDeclined
    }
}
