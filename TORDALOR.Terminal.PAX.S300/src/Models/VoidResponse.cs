using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.Terminal.PAX.S300.Models
{
    /// <summary>
    /// Implements IVoidResponse with four settable properties for a void's code, message, status
    /// and reference, and no behaviour.
    /// </summary>
    public class VoidResponse : IVoidResponse
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public TransactionStatus Status { get; set; }

        public string Reference { get; set; }
    }
}
