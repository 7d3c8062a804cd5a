using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the terminal's acceptance of the gateway response, with the signature when one was captured.
	/// </summary>
	public class AcceptanceResponse : TransactionAcknowledgment
	{
		Dictionary<string, string> tagData;

		public override Dictionary<string, string> TagData
		{
			get { return tagData; }
		}

		public string Signature { get; private set; }

		public ImageType? SignatureFormat { get; private set; }

		public AcceptanceResponse(Dictionary<string, string> tagData, string signature, ImageType? signatureFormat)
		{
			this.tagData = tagData;
			Signature = signature;
			SignatureFormat = signatureFormat;
		}
	}
}
