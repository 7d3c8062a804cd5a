/*
 * Base for the replies that ProcessGatewayResponseAsync returns. Static factories build each
 * subtype, and TagData is the one member every subtype must override.
 */
using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Abstract base class for the possible terminal responses.
	/// </summary>
	public abstract class TransactionAcknowledgment
	{
		/// <summary>
		/// PinRetryResponse and TerminalRetryResponse return null here, so callers must allow for
		/// it.
		/// </summary>
		public abstract Dictionary<string, string> TagData { get; }

		public static AcceptanceResponse CreateAcceptanceResponse(Dictionary<string, string> tagData)
		{
			// Only the tag data is supplied; both remaining constructor arguments are null.
			return new AcceptanceResponse(tagData, null, null);
		}

		public static RejectionResponse CreateRejectionResponse(EmvRejectionCode rejectionCode, string rejectionMessage, Dictionary<string, string> tagData)
		{
			return new RejectionResponse(rejectionCode, rejectionMessage, tagData);
		}

		public static ErrorResponse CreateErrorResponse(ErrorCode errorCode)
		{
			return new ErrorResponse(errorCode);
		}

		public static PinRetryResponse CreatePinRetryResponse(string encryptedPIN)
		{
			return new PinRetryResponse(encryptedPIN);
		}

		public static TerminalRetryResponse CreateTerminalRetryResponse(object auxiliaryData)
		{
			return new TerminalRetryResponse(auxiliaryData);
		}
	}
}
