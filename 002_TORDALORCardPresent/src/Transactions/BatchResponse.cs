/*
 * Result of a batch close: code, message, batch number, count, net amount, reference and status.
 * Each is mapped to a dictionary key by DictionaryKey.
 */
using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    public class BatchResponse : IResponse
    {
        [DictionaryKey("Transaction.Code", null, true)] public string Code { get; set; }
        [DictionaryKey("Transaction.Message", null, true)] public string Message { get; set; }
        [DictionaryKey("Batch.Number", null, true)] public string BatchNumber { get; set; }
        /// <summary>
        /// Count and NetAmount are not nullable, so they read 0 when no value was set.
        /// </summary>
        [DictionaryKey("Batch.Count", null, true)] public int Count { get; set; }
        [DictionaryKey("Batch.Net", null, true)] public decimal NetAmount { get; set; }
        [DictionaryKey("Batch.Reference", null, true)] public string Reference { get; set; }
        /// <summary>
        /// Status is the only key here passed a fourth DictionaryKey argument.
        /// </summary>
        [DictionaryKey("Batch.Status", null, true, true)] public TransactionStatus Status { get; set; }
    }
}
