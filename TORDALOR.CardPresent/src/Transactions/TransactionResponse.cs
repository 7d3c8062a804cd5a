/*
 * The result of a single transaction as read from a terminal. Most properties carry a
 * DictionaryKey naming their source key, such as Transaction.Code or TAC.Default. Amounts, flags
 * and the entry mode are nullable, so values that were never set stay null rather than 0 or false.
 */
using System;
using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    /// <summary>
    /// Status is the only property here whose last DictionaryKey argument is true; EmvTags is the
    /// only one without a DictionaryKey.
    /// </summary>
    public class TransactionResponse : IResponse
    {
        /// <summary>
        /// Status code identify why method failed: 
        /// </summary>
        [DictionaryKey("Transaction.Status", null, true, true)]
        public TransactionStatus? Status { get; set; }

        [DictionaryKey("Transaction.Code", null, true, false)]
        public string Code { get; set; }

        [DictionaryKey("Transaction.Message", null, true, false)]
        public string Message { get; set; }

        [DictionaryKey("Transaction.CVV", null, true, false)]
        public string CVV { get; set; }

        [DictionaryKey("Transaction.AvsMessage", null, true, false)]
        public string AvsMessage { get; set; }

        [DictionaryKey("Transaction.Reference", null, true, false)]
        public string Reference { get; set; }

        [DictionaryKey("Transaction.Id", null, true, false)]
        public string TransactionId { get; set; }

        /// <summary>
        /// Amounts are nullable, so an amount that was never set stays null instead of 0.
        /// </summary>
        [DictionaryKey("Transaction.Amount", null, true, false)]
        public decimal? Amount { get; set; }

        [DictionaryKey("Transaction.TaxAmount", null, true, false)]
        public decimal? TaxAmount { get; set; }

        [DictionaryKey("Transaction.CashbackAmount", null, true, false)]
        public decimal? CashbackAmount { get; set; }

        [DictionaryKey("Transaction.TipAmount", null, true, false)]
        public decimal? TipAmount { get; set; }

        [DictionaryKey("Transaction.ShippingAmount", null, true, false)]
        public decimal? ShippingAmount { get; set; }

        /// <summary>
        /// Kept as the raw string; nothing here parses it into a date.
        /// </summary>
        [DictionaryKey("Transaction.DateTime", null, true, false)]
        public string Timestamp { get; set; }

        /// <summary>
        /// Last four digits from card.
        /// </summary>
        [DictionaryKey("Transaction.CardLast4", null, true, false)]
        public string CardNumber { get; set; }

        /// <summary>
        /// Maps to the same key as TransactionRequest.ExpirationDate,
        /// Transaction.CardExpirationDate.
        /// </summary>
        [DictionaryKey("Transaction.CardExpirationDate", null, true, false)]
        public string ExpirationDate { get; set; }

        [DictionaryKey("Transaction.CardType", null, true, false)]
        public string CardType { get; set; }

        /// <summary>
        /// Null when the debit flag was never set, as distinct from false.
        /// </summary>
        [DictionaryKey("Transaction.IsDebit", null, true, false)]
        public bool? IsDebit { get; set; }

        /// <summary>
        /// Nullable, so a missing entry mode stays null instead of the enum's default value.
        /// </summary>
        [DictionaryKey("Transaction.EntryMode", null, true, false)]
        public EntryMode? EntryMode { get; set; }

        [DictionaryKey("Transaction.CurrencyCode", null, true, false)]
        public string CurrencyCode { get; set; }

        [DictionaryKey("Transaction.Vault.Token", null, true, false)]
        public string VaultToken { get; set; }

        /// <summary>
        /// Indicates whether the payment type is healthcare debit/credit
        /// </summary>
        [DictionaryKey("Transaction.HealthCare.IsFSA", null, true, false)]
        public bool? IsHealthCareFSA { get; set; }

        /// <summary>
        /// Has no DictionaryKey, so it carries no mapped key; it is null until assigned.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> EmvTags { get; set; }

        /// <summary>
        /// The image data and its format are both kept as strings, under separate keys.
        /// </summary>
        [DictionaryKey("Transaction.Signature.ImageData", null, true, false)]
        public string Signature { get; set; }
        [DictionaryKey("Transaction.Signature.ImageFormat", null, true, false)]
        public string SignatureImageFormat { get; set; }
        /// <summary>
        /// The three TAC values each map to their own TAC key and are kept as strings.
        /// </summary>
        [DictionaryKey("TAC.Default", null, true, false)]
        public string TacDefault { get; set; }
        [DictionaryKey("TAC.Denial", null, true, false)]
        public string TacDenial { get; set; }
        [DictionaryKey("TAC.Online", null, true, false)]
        public string TacOnline { get; set; }

        /// <summary>
        /// These three fields are plain strings mapped to their own Transaction keys.
        /// </summary>
        [DictionaryKey("Transaction.EMVErrorMessage", null, true, false)]
        public string EMVErrorMessage { get; set; }
        [DictionaryKey("Transaction.FrontEndPrompt", null, true, false)]
        public string FrontEndPrompt { get; set; }
        [DictionaryKey("Transaction.NetworkID", null, true, false)]
        public string NetworkID { get; set; }
    }
}
