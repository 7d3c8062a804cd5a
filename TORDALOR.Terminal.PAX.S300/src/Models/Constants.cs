/*
 * Shared result codes and fixed terminal settings. TerminalSettings treats any terminal result
 * code other than PaxOK as a failure when setting cashback options.
 */
namespace TORDALOR.Terminal.PAX.S300.Models
{
    using TORDALOR.CardPresent.Terminals;

    public static class Constants
    {
        public const string PaxOK = "000000";
        public const string PaxDecline = "000100";
        public const string PaxCancel = "100002";

        public const string TORDALORTerminalErr = "999999";

        public const string SignatureFileType = "jpg";
        public const ImageType TORDALORSignatureFileType = ImageType.JPG;
        public const string CommType = "UART";
    }
}
