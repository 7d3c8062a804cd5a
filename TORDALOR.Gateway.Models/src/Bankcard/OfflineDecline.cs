/*
 * Holds three string fields initialized to empty strings, plus a nested TACCodes enum whose three
 * members match the field names.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public class OfflineDecline
    {
        public string TacDefault = "";
        public string TacDenial = "";
        public string TacOnline = "";

        public enum TACCodes
        {
            Default,
            Denial,
            Online
        }
    }
}
