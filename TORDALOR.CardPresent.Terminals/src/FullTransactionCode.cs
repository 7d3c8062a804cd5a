namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the type of full card terminal transaction being processed.
	/// </summary>
	public enum FullTransactionCode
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
		Refund,
		/// <summary>
		/// Capture a previously authorized transaction
		/// </summary>
		Capture,
		/// <summary>
		/// Void transaction type
		/// </summary>
		Void,
		/// <summary>
		/// Force has no counterpart in the swipe TransactionCode enum, and Capture and Void are
		/// absent there too, so the two enums cannot be cast between by value.
		/// </summary>
		Force
	}
}
