using System;
using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the response from a completed transaction
	/// </summary>
	public interface ITransactionResponse
	{
		/// <summary>
		/// Transaction Status, i.e. Approved, declined, error, canceled
		/// </summary>
		TransactionStatus Status { get; }

		/// <summary>
		/// Response code from the payment gateway
		/// </summary>
		string Code { get; }

		/// <summary>
		/// Response message from the payment gateway
		/// </summary>
		string Message { get; }

		/// <summary>
		/// Address Verification System message from the payment gateway
		/// </summary>
		string AvsMessage { get; }

		/// <summary>
		/// Unique reference number
		/// </summary>
		string Reference { get; }

		/// <summary>
		/// May differ from the requested amount, so callers should record this value rather than
		/// the request.
		/// </summary>
		decimal ApprovedAmount { get; }

		/// <summary>
		/// The cashback amount, if customer selected cashback
		/// </summary>
		decimal CashbackAmount { get; }

		/// <summary>
		/// Tip Amount of service transactions
		/// </summary>
		decimal? TipAmount { get; }

		/// <summary>
		/// Time stamp of transaction
		/// </summary>
		DateTime Timestamp { get; }

		/// <summary>
		/// Card number of the transaction
		/// </summary>
		string CardNumber { get; }

		/// <summary>
		/// Expiration date of card
		/// </summary>
		string CardExpirationDate { get; }

		/// <summary>
		/// Type of card used in the transaction
		/// </summary>
		CardType CardType { get; }

		/// <summary>
		/// Kept apart from CardType, since a debit card can carry any card brand.
		/// </summary>
		bool IsDebit { get; }

		/// <summary>
		/// Null when the entry method is not known.
		/// </summary>
		EntryMode? EntryMode { get; }

		string CurrencyCode { get; }

		bool IsFSA { get; }

		string Signature { get; }

		ImageType? SignatureFormat { get; }

		/// <summary>
		/// EMV tags kept for receipts and records; this is separate from the terminal TagData.
		/// </summary>
		Dictionary<string, string> EmvTags { get; }

		string FrontEndToken { get; }
	}
}
