using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the reason the terminal could not complete the transaction.
	/// </summary>
	public class ErrorResponse : TransactionAcknowledgment
	{
		public ErrorCode ErrorCode { get; private set; }

		/// <summary>
		/// Always null; an error carries no tag data.
		/// </summary>
		public override Dictionary<string, string> TagData { get { return null; } }

		public ErrorResponse(ErrorCode errorCode)
		{
			ErrorCode = errorCode;
		}
	}
}
