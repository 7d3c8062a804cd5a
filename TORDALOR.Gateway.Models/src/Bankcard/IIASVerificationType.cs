namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Verification status for IIAS-flagged purchases: not verified, verified or exempt.
    /// </summary>
    public enum IIASVerificationType
    {
        NotVerified,
        Verified,
        Exempt
    }
}
