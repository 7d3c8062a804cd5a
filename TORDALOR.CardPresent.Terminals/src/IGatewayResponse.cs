using System.Collections.Generic;
using System.Linq;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the response from the payment gateway
	/// </summary>
	public interface IGatewayResponse
	{
		TransactionStatus Status { get; }
		string ResponseCode { get; }
		decimal Amount { get; }
		/// <summary>
		/// These tags are passed back to the terminal through ProcessGatewayResponseAsync.
		/// </summary>
		Dictionary<string, string> EmvTags { get; }
	}
}
