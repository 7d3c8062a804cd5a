using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the encrypted card holder pin from the card terminal.
	/// </summary>
	public class PinRetryResponse : TransactionAcknowledgment
	{
		public string EncryptedEmvPIN { get; private set; }

		/// <summary>
		/// Always null; only the encrypted PIN is returned.
		/// </summary>
		public override Dictionary<string, string> TagData { get { return null; } }

		public PinRetryResponse(string encryptedPIN)
		{
			EncryptedEmvPIN = encryptedPIN;
		}
	}
}
