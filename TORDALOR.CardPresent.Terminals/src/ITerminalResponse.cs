namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the emv tagData specific to EMV transactions.
	/// </summary>
	public interface ITerminalResponse : ITransactionDataResponse
	{
		/// <summary>
		/// The status of the EMV step, alongside the tag data inherited from
		/// ITransactionDataResponse.
		/// </summary>
		TransactionStatus Status { get; }
		string TacDefault { get; }
		string TacDenial { get; }
		string TacOnline { get; }
	}
}
