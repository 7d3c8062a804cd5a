using System;
using System.Threading.Tasks;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Defines the interface for a terminal that encompases the core capabilities of all Swipe terminals.
	/// </summary>
	public interface ISwipeTerminal : ITerminal, IDisposable
	{
		/// <summary>
		/// Gets the actual terminal type.
		/// </summary>
		string TerminalType { get; }

		/// <summary>
		/// Requests card payment information from the terminal based on the transaction code and
		/// total amount of a transaction.
		/// </summary>
		/// <param name="totalAmount">Transaction amount including tax, shipping, and tip amounts</param>
		/// <param name="tipAmount">The tip amount</param>
		/// <param name="transactionCode">The type of transaction being processed</param>
		/// <param name="auxiliaryData">The transaction context</param>
		Task<ITransactionDataResponse> GetTransactionDataAsync(decimal totalAmount, decimal? tipAmount, TransactionCode transactionCode, object auxiliaryData = null);
	}
}
