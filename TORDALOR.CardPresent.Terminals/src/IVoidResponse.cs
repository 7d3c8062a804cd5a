namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the response to send back to the payment gateway
	/// </summary>
	public interface IVoidResponse
	{
		/// <summary>
		/// Transaction Status, Approved, declined, error, or canceled
		/// </summary>
		TransactionStatus Status { get; }

		/// <summary>
		/// Gateway response code
		/// </summary>
		string Code { get; }

		/// <summary>
		/// Gatway response message
		/// </summary>
		string Message { get; }

		/// <summary>
		/// Unique reference number
		/// </summary>
		string Reference { get; }
	}
}
