namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the reasons a EMV transaction failed.
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>
		/// The pin pad is unavailable
		/// </summary>
		PinPadUnavailable = 5001,

		/// <summary>
		/// The transaction was canceled
		/// </summary>
		TransactionCanceled,
		/// <summary>
		/// The card was removed before those transaction could be completed
		/// </summary>
		CardRemoved,
		/// <summary>
		/// An error with the chip prevent the transaction from completing 
		/// </summary>
		ChipError
	}

	public static class ErrorCodeExtensions
	{
		/// <summary>
		/// Returns text for display or logging, and null for any value outside the four defined
		/// codes.
		/// </summary>
		public static string GetDescription(this ErrorCode errorCode)
		{
			// A code added to ErrorCode needs its own case here, or it falls to the default and
			// gets no description.
			switch (errorCode)
			{
				case ErrorCode.PinPadUnavailable:
					return "The PIN pad is unavailable";

				case ErrorCode.TransactionCanceled:
					return "The transaction was canceled";

				case ErrorCode.CardRemoved:
					return "The card was removed before the transaction could be completed";

				case ErrorCode.ChipError:
					return "An error with the chip prevented the transaction from completing";

				default:
					return null;
			}
		}
	}
}
