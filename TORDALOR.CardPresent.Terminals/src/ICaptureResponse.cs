using System.Linq;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the response from a completed capture transaction.
	/// </summary>
	public interface ICaptureResponse
	{
		TransactionStatus Status { get; }
		string Reference { get; }
		decimal ApprovedAmount { get; }
		/// <summary>
		/// Null means no tip came back with the capture, which is distinct from a zero tip.
		/// </summary>
		decimal? TipAmount { get; }
		string Code { get; }
		string Message { get; }
		string Signature { get; }
		/// <summary>
		/// Null when no signature image was returned.
		/// </summary>
		ImageType? SignatureFormat { get; }
	}
}
