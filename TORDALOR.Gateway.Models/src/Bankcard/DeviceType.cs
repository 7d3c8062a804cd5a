namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Device type names as strings; SecureMag and Augusta have values that differ from their
    /// constant names.
    /// </summary>
    public static class DeviceType
    {
        public const string Ipp320BlueFin = "Ipp320BlueFin";
        public const string Ipp320InHouse = "Ipp320InHouse";
        public const string SecureMag = "IDTechSecureMag";
        public const string Magtek = "Magtek";
        public const string Augusta = "IDTechAugusta";
        public const string SREDKey = "SREDKey";
    }
}
