/*
 * Holds a KSID string, a serial number and an integer counter.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public class KSNData
    {
        public string KSID { get; set; }
        public string SerialNumber { get; set; }
        public int Counter { get; set; }
    }
}
