namespace TORDALOR.Gateway.Models.VirtualCheck
{
    /// <summary>
    /// Entry class codes a virtual check transaction may carry, six in all.
    /// </summary>
    public enum VirtualCheckClass
    {
        PPD,
        CCD,
        ARC,
        WEB,
        TEL,
        RCK
    }
}
