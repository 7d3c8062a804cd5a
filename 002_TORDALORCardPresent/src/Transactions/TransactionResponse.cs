/*
 * Carries a transaction's outcome: status, code and messages, reference and id, amounts, card
 * details, entry mode, currency, vault token, and a healthcare flag. It also holds EMV tags and
 * captured signature image data. Every property except EmvTags is tagged with DictionaryKey.
 */
using System;
using System.Collections.Generic;
using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    /// <summary>
    /// Represents the response/result of a transaction.
    /// </summary>
    public class TransactionResponse : IResponse
    {
        /// <summary>
        /// Status is the only key here passed a fourth DictionaryKey argument, just as Batch.Status
        /// is in BatchResponse.
        /// </summary>
        [DictionaryKey("Transaction.Status", null, true, true)] public TransactionStatus Status { get; set; }
        [DictionaryKey("Transaction.Code", null, true)] public string Code { get; set; }
        [DictionaryKey("Transaction.Message", null, true)] public string Message { get; set; }
        [DictionaryKey("Transaction.AvsMessage", null, true)] public string AvsMessage { get; set; }
        [DictionaryKey("Transaction.Reference", null, true)] public string Reference { get; set; }
        [DictionaryKey("Transaction.Id", null, true)] public string TransactionId { get; set; }
        /// <summary>
        /// The amounts, and the flags below, are nullable, so a value the response did not contain
        /// stays null rather than reading as 0 or false.
        /// </summary>
        [DictionaryKey("Transaction.Amount", null, true)] public decimal? Amount { get; set; }
        [DictionaryKey("Transaction.TaxAmount", null, true)] public decimal? TaxAmount { get; set; }
        [DictionaryKey("Transaction.CashbackAmount", null, true)] public decimal? CashbackAmount { get; set; }
        [DictionaryKey("Transaction.TipAmount", null, true)] public decimal? TipAmount { get; set; }
        [DictionaryKey("Transaction.ShippingAmount", null, true)] public decimal? ShippingAmount { get; set; }
        /// <summary>
        /// The date and time is kept as a string and is not parsed into a DateTime.
        /// </summary>
        [DictionaryKey("Transaction.DateTime", null, true)] public string Timestamp { get; set; }
        /// <summary>
        /// Despite its name, CardNumber maps to the Transaction.CardLast4 key.
        /// </summary>
        [DictionaryKey("Transaction.CardLast4", null, true)] public string CardNumber { get; set; }
        [DictionaryKey("Transaction.CardExpirationDate", null, true)] public string ExpirationDate { get; set; }
        [DictionaryKey("Transaction.CardType", null, true)] public string CardType { get; set; }
        [DictionaryKey("Transaction.IsDebit", null, true)] public bool? IsDebit { get; set; }
        [DictionaryKey("Transaction.EntryMode", null, true)] public EntryMode? EntryMode { get; set; }
        [DictionaryKey("Transaction.CurrencyCode", null, true)] public string CurrencyCode { get; set; }
        [DictionaryKey("Transaction.Vault.Token", null, true)] public string VaultToken { get; set; }
        [DictionaryKey("Transaction.HealthCare.IsFSA", null, true)] public bool? IsHealthCareFSA { get; set; }
        /// <summary>
        /// EmvTags has no DictionaryKey attribute, so the key mapping described by the attributes
        /// does not cover it.
        /// </summary>
        public Dictionary<string, string> EmvTags { get; set; }
        [DictionaryKey("Transaction.Signature.ImageData", null, true)] public string Signature { get; set; }
        [DictionaryKey("Transaction.Signature.ImageFormat", null, true)] public string SignatureImageFormat { get; set; }
    }
}
