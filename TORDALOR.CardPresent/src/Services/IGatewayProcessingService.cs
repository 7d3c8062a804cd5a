using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway.Models.Bankcard;
using TORDALOR.Gateway.Models.Settlement;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// This service carries the gateway calls behind transactions, batches and external transaction
    /// records. Every member is asynchronous and returns a Task.
    /// </summary>
    public interface IGatewayProcessingService
    {
        /// <summary>
        /// Processes the capture asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task ProcessCaptureAsync(TransactionRequest request);

        /// <summary>
        /// Processes the refund asynchronous.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="transactionId">The transaction id.</param>
        /// <returns></returns>
        Task<BankcardResult> ProcessRefundAsync(string reference, decimal amount, string transactionId);

        /// <summary>
        /// Processes the transaction asynchronous.
        /// </summary>
        /// <param name="transactionData">The transaction data.</param>
        /// <param name="transactionCode">The transaction code.</param>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task<BankcardResult> ProcessTransactionAsync(ITransactionData transactionData, TransactionCode transactionCode, TransactionRequest request);

        /// <summary>
        /// Processes the force asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task<BankcardResult> ProcessForceAsync(TransactionRequest request);

        /// <summary>
        /// Voids the transaction asynchronous.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="rejectionCode">The rejection code.</param>
        /// <param name="tags">The tags.</param>
        /// <returns></returns>
        Task VoidTransactionAsync(string reference, EmvRejectionCode? rejectionCode = null, Dictionary<string, string> tags = null);

        /// <summary>
        /// Closes the batch asynchronous.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <param name="net">The net.</param>
        /// <returns></returns>
        Task<SettlementResult> CloseBatchAsync(int? count, decimal? net);

        /// <summary>
        /// Creates the external transaction asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="transactionCode">The transaction code.</param>
        /// <returns></returns>
        Task<string> CreateExternalTransactionAsync(TransactionRequest request, FullTransactionCode transactionCode);

        /// <summary>
        /// Updates the external transaction asynchronous.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="request">The request.</param>
        /// <param name="transactionCode">The transaction code.</param>
        /// <param name="terminalResponse">The terminal response.</param>
        /// <returns></returns>
        Task UpdateExternalTransactionAsync(string reference, TransactionRequest request, FullTransactionCode transactionCode, ITransactionResponse terminalResponse);

        /// <summary>
        /// Gets the terminal reference asynchronous.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns></returns>
        Task<string> GetTerminalReferenceAsync(string reference);
        /// <summary>
        /// Updates the external transaction as capture asynchronous.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        Task UpdateExternalTransactionAsCaptureAsync(string reference, ExternalTransactionUpdateRequest request);

        /// <summary>
        /// Updates the external transaction as void asynchronous.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="terminalReference">The terminal reference.</param>
        /// <returns></returns>
        Task UpdateExternalTransactionAsVoidAsync(string reference, string terminalReference);

        /// <summary>
        /// Closes the external batch asynchronous.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        Task CloseExternalBatchAsync(DateTime date);

        /// <summary>
        /// Gets the external batch summary asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<SettlementResult> GetExternalBatchSummaryAsync();

        /// <summary>
        /// Processes the swipe terminal transaction asynchronous.
        /// </summary>
        /// <param name="transactionData">The transaction data.</param>
        /// <param name="transactionCode">The transaction code.</param>
        /// <param name="request">The request.</param>
        /// <param name="terminalType">Type of the terminal.</param>
        /// <returns></returns>
        Task<BankcardResult> ProcessSwipeTerminalTransactionAsync(ITransactionData transactionData, TransactionCode transactionCode, TransactionRequest request, string terminalType);
    }
}
