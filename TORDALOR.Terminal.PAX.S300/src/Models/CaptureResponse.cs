/*
 * Holds the outcome of a capture request: the result code, message and status, the approved amount
 * and reference, an optional tip, and any signature image with its format.
 */
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.Terminal.PAX.S300.Models
{
    public class CaptureResponse : ICaptureResponse
    {
        public string Code { get; set; }

        public string Message { get; set; }
        public TransactionStatus Status { get; set; }

        public decimal ApprovedAmount { get; set; }
        public string Signature { get; set; }
        public ImageType? SignatureFormat { get; set; }
        public string Reference { get; set; }
        public decimal? TipAmount { get; set; }
    }
}
