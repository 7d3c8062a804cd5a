namespace TORDALOR.Gateway.Models
{
    /// <summary>
    /// Requests that report their processing route; null means the route cannot be determined.
    /// </summary>
    public interface IProcessingRequest
    {
        ProcessingType? ProcessingType { get; }
    }

    public enum ProcessingType
    {
        Retail,
        ECommerce,
        Debit,
        PurchaseCard,
        ACH,
        Settlement
    }
}
