namespace TORDALOR.Gateway
{
    /// <summary>
    /// Transaction codes with explicit values; 5, 7, 8 and 9 are unused.
    /// </summary>
    public enum TransactionCode
    {
        Sale = 1,
        Authorization = 2,
        Force = 3,
        Void = 4,
        Credit = 6,
        CreditByReference = 10,
        Capture = 11,
    }
}
