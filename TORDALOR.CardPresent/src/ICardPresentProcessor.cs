using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;

namespace TORDALOR.CardPresent
{
    /// <summary>
    /// This contract is implemented by the processor that CardPresentService wraps. Its four events
    /// are re-raised by the service to COM clients.
    /// </summary>
    public interface ICardPresentProcessor
    {
        /// <summary>
        /// Connects this instance.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Forces the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        void Force(TransactionRequest request);

        /// <summary>
        /// Occurs when [on batch response received].
        /// </summary>
        event CardPresentProcessor.BatchResponseReceivedHandler OnBatchResponseReceived;

        /// <summary>
        /// Occurs when [on reset].
        /// </summary>
        event CardPresentProcessor.ResetHandler OnReset;

        /// <summary>
        /// Occurs when [on status changed].
        /// </summary>
        event CardPresentProcessor.StatusChangedHandler OnStatusChanged;

        /// <summary>
        /// Occurs when [on transaction response received].
        /// </summary>
        event CardPresentProcessor.TransactionResponseReceivedHandler OnTransactionResponseReceived;

        /// <summary>
        /// Pres the authorization.
        /// </summary>
        /// <param name="request">The request.</param>
        void PreAuthorization(TransactionRequest request);
        
        /// <summary>
        /// Pres the authorization completion.
        /// </summary>
        /// <param name="request">The request.</param>
        void PreAuthorizationCompletion(TransactionRequest request);

        /// <summary>
        /// Refunds the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        void Refund(TransactionRequest request);

        /// <summary>
        /// Resets the active transaction.
        /// </summary>
        void Reset();

        /// <summary>
        /// This is delegated unchanged from the RebootTerminal method of CardPresentService.
        /// </summary>
        void RebootTerminal();

        /// <summary>
        /// Sales the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        void Sale(TransactionRequest request);

        /// <summary>
        /// Commences closing a batch.
        /// </summary>
        /// <param name="request">The request.</param>
        void Batch(BatchRequest request);

        /// <summary>
        /// Commences inquiring about a specific batch.
        /// </summary>
        void BatchInquiry();

        /// <summary>
        /// Commences setting the client gateway credentials.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientKey">The client key.</param>
        void SetClientCredentials(string clientId, string clientKey);
        
        /// <summary>
        /// Commences setting the merchant gateway credentials.
        /// </summary>
        /// <param name="merchantId">The merchant id.</param>
        /// <param name="merchantKey">The merchant key.</param>
        void SetMerchantCredentials(string merchantId, string merchantKey);
        
        /// <summary>
        /// Commences setting both the client and merchant gateway credentials.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientKey">The client key.</param>
        /// <param name="merchantId">The merchant id.</param>
        /// <param name="merchantKey">The merchant key.</param>
        void SetCredentials(string clientId, string clientKey, string merchantId, string merchantKey);

        /// <summary>
        /// Commences updating the system.
        /// </summary>
        void SystemUpdate();

        /// <summary>
        /// Gets the terminal status.
        /// </summary>
        /// <value>
        /// The terminal status.
        /// </value>
        TerminalStatus TerminalStatus { get; }
        
        /// <summary>
        /// Voids the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        void Void(TransactionRequest request);
    }
}
