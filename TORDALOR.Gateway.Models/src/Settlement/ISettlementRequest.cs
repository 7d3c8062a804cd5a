namespace TORDALOR.Gateway.Models.Settlement
{
    /// <summary>
    /// Settlement requests that report whether they settle bankcard, purchase card or ACH.
    /// </summary>
    public interface ISettlementRequest
    {
        SettlementType SettlementType { get; }
    }
}
