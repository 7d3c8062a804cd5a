namespace TORDALOR.Gateway.Models
{
    /// <summary>
    /// Transaction outcome, with None as the default value 0.
    /// </summary>
    public enum TransactionStatus
    {
        None,
        Approved,
        Declined,
        PartialClosure,
        Error
    }
}
