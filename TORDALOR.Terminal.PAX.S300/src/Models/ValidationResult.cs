namespace TORDALOR.Terminal.PAX.S300.Models
{
    using CardPresent.Terminals;

    /// <summary>
    /// Data holder for a result's code, message, transaction status and reference, with no logic of
    /// its own.
    /// </summary>
    public class ValidationResult
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public TransactionStatus Status { get; set; }

        public string Reference { get; set; }
    }
}
