using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the information needed to retry a terminal when there is an error like the card being 
	/// left in the terminal during a transaction.
	/// </summary>
	public class TerminalRetryResponse : TransactionAcknowledgment
	{
		/// <summary>
		/// Opaque context that is passed back unchanged to GetTransactionDataAsync when retrying.
		/// </summary>
		public object AuxiliaryData { get; private set; }

		public override Dictionary<string, string> TagData
		{
			// Always null, because a retry carries no tag data.
			get { return null; }
		}

		public TerminalRetryResponse(object auxiliaryData)
		{
			AuxiliaryData = auxiliaryData;
		}
	}
}
