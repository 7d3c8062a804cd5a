using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the information needed to cancel and transaction and return a rejection code to the terminal
	/// </summary>
	public class RejectionResponse : TransactionAcknowledgment
	{
		/// <summary>
		/// Held in a field because TagData is get-only and overrides the abstract base.
		/// </summary>
		Dictionary<string, string> tagData;

		public override Dictionary<string, string> TagData
		{
			get { return tagData; }
		}

		public EmvRejectionCode RejectionCode { get; private set; }

		public string RejectionMessage { get; private set; }

		/// <summary>
		/// The tag data may still go to the terminal with the rejection code.
		/// </summary>
		public RejectionResponse(EmvRejectionCode rejectionCode, string rejectionMessage, Dictionary<string, string> tagData)
		{
			RejectionCode = rejectionCode;
			RejectionMessage = rejectionMessage;
			this.tagData = tagData;
		}
	}
}
