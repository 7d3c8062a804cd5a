namespace TORDALOR.Gateway.Models.VirtualCheck
{
    /// <summary>
    /// Bank account kind for virtual checks: checking or savings.
    /// </summary>
    public enum AccountType
    {
        Checking,
        Savings
    }
}
