namespace TORDALOR.CardPresent.Terminals
{
	public enum CardType
	{
		Visa,
		MasterCard,
		Discover,
		Amex,
		Other
	}

	/// <summary>
	/// Failed is the first member and so the default value, meaning an unset status reads as Failed.
	/// </summary>
	public enum TransactionStatus
	{
		Failed,
		Approved,
		Declined,
		Canceled
	}

	/// <summary>
	/// Contains the status of a terminal card read.
	/// </summary>
	public enum CardStatus
	{
		CardInserted,
		CardRemoved,
		ChipError,
		CardSwiped,
		SwipError,
		UnknowError
	}
}
