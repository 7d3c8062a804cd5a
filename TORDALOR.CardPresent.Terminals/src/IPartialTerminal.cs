using System;
using System.Threading.Tasks;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Defines the interface for a terminal that encompases the core capabilities of all Partial terminals.
	/// </summary>
	public interface IPartialTerminal : ITerminal, IDisposable
	{
		/// <summary>
		/// Requests the partial terminal process a request and return a response.
		/// </summary>
		/// <param name="request">Contains information needed to process a pre-authorization or completed authorization/sales</param>
		/// <param name="transactionCode">The type of transaction being processed</param>
		Task<ITransactionResponse> ProcessTransactionAsync(ITransactionRequest request, FullTransactionCode transactionCode);

		/// <summary>
		/// Requests that a capture transaction be processed.
		/// </summary>
		/// <param name="request">Contains information needed to perform a capture transaction. That is,
		/// completing a pre-authorized transaction, typically made by a restaurant or hotel.</param>
		/// <returns>Contains the response from a completed capture transaction.</returns>
		Task<ICaptureResponse> ProcessCaptureAsync(ICaptureRequest request);

		/// <summary>
		/// Requests the processing of a void request
		/// </summary>
		/// <param name="reference">The previous transaction that is to be voided</param>
		/// <returns>Contains information that was responded to the void request</returns>
		Task<IVoidResponse> ProcessVoidAsync(string reference);

		/// <summary>
		/// Closes the close of business batch
		/// </summary>
		/// <returns>Contains information about the completed batch</returns>
		Task<IBatchResponse> CloseBatchAsync();
	}
}
