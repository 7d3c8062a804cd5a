namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Transaction kinds with explicit values 2 and 4; no member has 0.
    /// </summary>
    public enum TransactionType
    {
        Retail = 2,
        EMV = 4
    }
}
