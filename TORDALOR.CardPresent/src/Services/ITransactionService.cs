using System.Threading.Tasks;
using TORDALOR.CardPresent.Transactions;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// Each operation returns its response as a Task, while the processor's methods return void and
    /// report results through events.
    /// </summary>
    public interface ITransactionService
    {
        /// <summary>
        /// Processes the authorization asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task<TransactionResponse> ProcessAuthorizationAsync(TransactionRequest request);

        /// <summary>
        /// Processes the sale asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task<TransactionResponse> ProcessSaleAsync(TransactionRequest request);

       
        /// <summary>
        /// Processes the refund asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task<TransactionResponse> ProcessRefundAsync(TransactionRequest request);

        /// <summary>
        /// Processes the capture asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task<TransactionResponse> ProcessCaptureAsync(TransactionRequest request);

        /// <summary>
        /// Processes the void asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task<TransactionResponse> ProcessVoidAsync(TransactionRequest request);

        /// <summary>
        /// Processes the force asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task<TransactionResponse> ProcessForceAsync(TransactionRequest request);

        /// <summary>
        /// Closes the batch asynchronous.
        /// </summary>
        /// <param name="batchRequest">The batch request.</param>
        /// <returns></returns>
        Task<BatchResponse> CloseBatchAsync(BatchRequest batchRequest);

        /// <summary>
        /// Gets the batch summary asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<BatchResponse> GetBatchSummaryAsync();
    }
}
