/*
 * Pairs an EMV error message with a FrontEndPrompt string.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public class EMVError
    {
        public string EmvErrorMessage { get; set; }
        public string FrontEndPrompt { get; set; }
    }
}
