namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the card data read by a full or swipe terminal, sent on to the payment gateway.
	/// </summary>
	public interface ITransactionData : ITransactionDataResponse
	{
		decimal Amount { get; }
		string CardExpirationDate { get; }
		string CardNumber { get; }
		string CardType { get; }
		decimal CashbackAmount { get; }
		string CurrencyCode { get; }
		/// <summary>
		/// A debit transaction is one that carries a PIN.
		/// </summary>
		string DebitPIN { get; }
		/// <summary>
		/// Set again when the terminal asks for a PIN retry.
		/// </summary>
		string EncryptedEmvPIN { get; set; }
		EntryMode EntryMode { get; }
		FallbackReason? Fallback { get; }
		bool IsContactlessMagStripe { get; }
		string KernelVersion { get; }
		string SerialNumber { get; }
		decimal? TipAmount { get; }
		string TrackData { get; }
		string EncryptedSwipeData { get; }
	}
}
