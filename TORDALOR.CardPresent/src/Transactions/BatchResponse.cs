/*
 * A batch result read from a terminal. Each property carries the dictionary key it maps to, such
 * as Batch.Number or Batch.Net.
 */
using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    public class BatchResponse : IResponse
    {
        [DictionaryKey("Transaction.Code", null, true, false)]
        public string Code { get; set; }

        [DictionaryKey("Transaction.Message", null, true, false)]
        public string Message { get; set; }

        [DictionaryKey("Batch.Number", null, true, false)]
        public string BatchNumber { get; set; }

        [DictionaryKey("Batch.Count", null, true, false)]
        public int Count { get; set; }

        [DictionaryKey("Batch.Net", null, true, false)]
        public decimal NetAmount { get; set; }

        [DictionaryKey("Batch.Reference", null, true, false)]
        public string Reference { get; set; }

        /// <summary>
        /// This is the only property here whose last DictionaryKey argument is true. Being
        /// nullable, it stays null when no status is set.
        /// </summary>
        [DictionaryKey("Batch.Status", null, true, true)]
        public TransactionStatus? Status { get; set; }
    }
}
