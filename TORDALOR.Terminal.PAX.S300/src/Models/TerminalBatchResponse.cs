/*
 * Holds the result of a batch request: the batch number, transaction count and net amount, along
 * with the reference, status, code and message.
 */
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.Terminal.PAX.S300.Models
{
    public class TerminalBatchResponse : IBatchResponse
    {
        public string BatchNumber { get; set; }
        public int Count { get; set; }
        public decimal NetAmount { get; set; }
        public string Reference { get; set; }
        public TransactionStatus Status { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
