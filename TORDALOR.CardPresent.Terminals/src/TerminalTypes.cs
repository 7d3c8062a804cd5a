using TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Reasons a chip read may fall back to swipe, matching EntryMode.FallbackSwipe.
	/// </summary>
	public enum FallbackReason
	{
		/// <summary>
		/// The card chip contains no applications the terminal supports.
		/// </summary>
		EmptyCandidateList,
		/// <summary>
		/// The chip card reader has an internal problem.
		/// </summary>
		TechnicalError
	}

	/// <summary>
	/// Contains the method used for a payment transaction on a card present transaction
	/// </summary>
	public enum EntryMode
	{
		/// <summary>
		/// Card used Chip entry mode
		/// </summary>
		Chip,
		/// <summary>
		/// Card used Contactless entry mode
		/// </summary>
		Contactless,
		/// <summary>
		/// Card used fallback swipe entry mode
		/// </summary>
		FallbackSwipe,
		/// <summary>
		/// Card used swipe entry mode
		/// </summary>
		Swipe,
		/// <summary>
		/// Card used manual entry mode
		/// </summary>
		Manual
	}

	/// <summary>
	/// Sent to the terminal in a RejectionResponse to cancel an EMV transaction.
	/// </summary>
	public enum EmvRejectionCode
	{
		VoidedByCustomer,
		Incomplete,
		PosConfirmationMissing,
		PosPartialReversal,
		ChipCardRemoved,
		ChipDeclined,
	}
}
