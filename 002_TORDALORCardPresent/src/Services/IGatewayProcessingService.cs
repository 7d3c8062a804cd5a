/*
 * Contract for the asynchronous calls to the payment gateway. It covers authorizing, forcing,
 * refunding, capturing and voiding bankcard transactions, and closing the gateway batch. It also
 * keeps external transaction records in step with what the terminal reported, including a dated
 * external batch close. Most calls name an existing transaction by a reference string.
 */
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway.Models.Settlement;
using System.Threading.Tasks;
using System;
using TORDALOR.Gateway.Models.Bankcard;
using System.Collections.Generic;

namespace TORDALOR.CardPresent.Services
{
    public interface IGatewayProcessingService
    {
        Task ProcessCaptureAsync(TransactionRequest request);
        Task<BankcardResult> ProcessRefundAsync(string reference, decimal amount, string transactionId);
        Task<BankcardResult> ProcessTransactionAsync(ITransactionData transactionData, TransactionCode transactionCode, TransactionRequest request);
        Task<BankcardResult> ProcessForceAsync(TransactionRequest request);
        /// <summary>
        /// The rejection code and the EMV tag dictionary are optional and default to null when a
        /// void needs neither.
        /// </summary>
        Task VoidTransactionAsync(string reference, EmvRejectionCode? rejectionCode = null, Dictionary<string, string> tags = null);
        /// <summary>
        /// Count and net are nullable here, matching the optional fields of BatchRequest.
        /// </summary>
        Task<SettlementResult> CloseBatchAsync(int? count, decimal? net);
        Task<string> CreateExternalTransactionAsync(TransactionRequest request, FullTransactionCode transactionCode);
        Task UpdateExternalTransactionAsync(string reference, TransactionRequest request, FullTransactionCode transactionCode, ITransactionResponse terminalResponse);
        Task<string> GetTerminalReferenceAsync(string reference);
        Task UpdateExternalTransactionAsCaptureAsync(string reference, ExternalTransactionUpdateRequest request);
        Task UpdateExternalTransactionAsVoidAsync(string reference, string terminalReference);
        Task CloseExternalBatchAsync(DateTime date);
    }
}
