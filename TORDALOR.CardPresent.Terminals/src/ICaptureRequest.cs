namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains information needed to perform a capture transaction. That is,
	/// completing a pre-authorized transaction, typically made by a restaurant or hotel.
	/// </summary>
	public interface ICaptureRequest
	{
		/// <summary>
		/// Amount is kept apart from tax, tip and shipping, each held in its own field.
		/// </summary>
		decimal Amount { get; }
		decimal TaxAmount { get; }
		/// <summary>
		/// Null means no tip was given, which is distinct from a tip of zero.
		/// </summary>
		decimal? TipAmount { get; }
		decimal ShippingAmount { get; }
		string Reference { get; }
		string CustomerNumber { get; }
	}
}
