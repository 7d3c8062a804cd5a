using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains card processing information sent by the terminal
	/// </summary>
	public interface ITransactionDataResponse
	{
		/// <summary>
		/// EMV tag values keyed by tag name, as read from the card.
		/// </summary>
		Dictionary<string, string> TagData { get; }
	}
}
