using System.Threading.Tasks;
using TORDALOR.CardPresent.Transactions;

namespace TORDALOR.CardPresent.Services
{
  /// <summary>
  /// Processes card present transactions.
  /// </summary>
  public interface ITransactionService
  {
    /// <summary>
    /// Process an authorization request.
    /// </summary>
    /// <param name="request">The authorization request.</param>
    /// <returns>A transaction response.</returns>
    Task<TransactionResponse> ProcessAuthorizationAsync(TransactionRequest request);

    /// <summary>
    /// Process a sale request.
    /// </summary>
    /// <param name="request">The sale request.</param>
    /// <returns>A transaction response.</returns>
    Task<TransactionResponse> ProcessSaleAsync(TransactionRequest request);

    /// <summary>
    /// Process a refund request.
    /// </summary>
    /// <param name="request">The refund request.</param>
    /// <returns>A transaction response.</returns>
    Task<TransactionResponse> ProcessRefundAsync(TransactionRequest request);

    /// <summary>
    /// Process a capture request.
    /// </summary>
    /// <param name="request">The capture request.</param>
    /// <returns>A transaction response.</returns>
    Task<TransactionResponse> ProcessCaptureAsync(TransactionRequest request);

    /// <summary>
    /// Process a void request.
    /// </summary>
    /// <param name="request">The void request.</param>
    /// <returns>A transaction response.</returns>
    Task<TransactionResponse> ProcessVoidAsync(TransactionRequest request);

    /// <summary>
    /// Process a force request.
    /// </summary>
    /// <param name="request">The force request.</param>
    /// <returns>A transaction response.</returns>
    Task<TransactionResponse> ProcessForceAsync(TransactionRequest request);

    /// <summary>
    /// Closes the batch associated with the specified batch request.
    /// </summary>
    /// <param name="batchRequest">The batch request.</param>
    /// <returns>A batch response.</returns>
    Task<BatchResponse> CloseBatchAsync(BatchRequest batchRequest);
  }
}
