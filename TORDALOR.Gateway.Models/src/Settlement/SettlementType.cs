namespace TORDALOR.Gateway.Models.Settlement
{
    /// <summary>
    /// The three kinds of settlement batch: bankcard, purchase card and ACH.
    /// </summary>
    public enum SettlementType
    {
        Bankcard,
        PurchaseCard,
        ACH
    }
}
