/*
 * Card data captured for one transaction, plus its EMV tag dictionary. The class implements both
 * ITransactionData and ITransactionDataResponse, so one object serves as input and as response
 * data.
 */
using System.Collections.Generic;

using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    /// <summary>
    /// TransactionData provides encapsulation of various EMV Tags.
    /// </summary>
	class TransactionData : ITransactionData, ITransactionDataResponse
	{
		public decimal Amount { get ; set ; }
		public string CardExpirationDate { get ; set ; }
		public string CardNumber { get ; set ; }
		public string CardType { get ; set ; }
		public decimal CashbackAmount { get ; set ; }
		public string CurrencyCode { get ; set ; }
		public string DebitPIN { get ; set ; }
		public string EncryptedEmvPIN { get ; set ; }
		public Terminals.EntryMode EntryMode { get ; set ; }
		/// <summary>
		/// Null means no fallback reason was recorded.
		/// </summary>
		public FallbackReason? Fallback { get ; set ; }
		public bool IsContactlessMagStripe { get ; set ; }
		public string KernelVersion { get ; set ; }
		public string SerialNumber { get ; set ; }
		/// <summary>
		/// Nullable, so a missing tip differs from a zero tip, unlike CashbackAmount, which
		/// defaults to 0.
		/// </summary>
		public decimal? TipAmount { get ; set ; }
		public string TrackData { get ; set ; }
		/// <summary>
		/// Null until assigned; nothing here creates the dictionary.
		/// </summary>
		public Dictionary<string,string> TagData { get ; set ; }
		public string EncryptedSwipeData { get ; set ; }
	}
}
