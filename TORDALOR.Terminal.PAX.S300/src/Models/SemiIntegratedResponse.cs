/*
 * Holds the result of a card transaction. Transaction.Process fills it in one of two ways. When
 * the terminal's reply is not approved, only Code, Message, Status, Reference and Timestamp are
 * set and every other member keeps its default. When the reply is approved,
 * ResponseParser.GetResponseData builds the object, and the signature members are then filled in.
 */
using TORDALOR.CardPresent.Terminals;
using System;
using System.Collections.Generic;

namespace TORDALOR.Terminal.PAX.S300.Models
{
    public class SemiIntegratedResponse : ITransactionResponse
    {
        public decimal ApprovedAmount { get; set; }
        public string CardExpirationDate { get; set; }
        public string CardNumber { get; set; }
        public decimal CashbackAmount { get; set; }
        public string Code { get; set; }
        public string CurrencyCode { get; set; }
        public Dictionary<string, string> EmvTags { get; set; }
        public bool IsDebit { get; set; }
        public bool IsFSA { get; set; }
        public string Message { get; set; }
        public string Reference { get; set; }
        public TransactionStatus Status { get; set; }
        public DateTime Timestamp { get; set; }
        public string Signature { get; set; }
        /// <summary>
        /// Transaction.Process clears this and sets it to JPG only when the terminal reports a
        /// signature, so null means no signature was requested.
        /// </summary>
        public ImageType? SignatureFormat { get; set; }
        public EntryMode? EntryMode { get; set; }
        public decimal? TipAmount { get; set; }
        public string AvsMessage { get; set; }
        public string FrontEndToken { get; set; }
        public CardType CardType { get; set; }
    }
}
