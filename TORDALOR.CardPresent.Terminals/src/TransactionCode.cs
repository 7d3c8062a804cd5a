namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the type of a swipe terminal transaction being processed.
	/// </summary>
	public enum TransactionCode
	{
		/// <summary>
		/// Authorization only transaction type
		/// </summary>
		Authorization,
		/// <summary>
		/// Sales transaction type
		/// </summary>
		Sale,
		/// <summary>
		/// Refund transaction type
		/// </summary>
		Refund
	}
}
