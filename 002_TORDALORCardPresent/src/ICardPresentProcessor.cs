/*
 * Declares what a card-present processor offers its callers. It covers sale, refund, void, force,
 * pre-authorization and completion, each taking a TransactionRequest, plus batch closing,
 * connection control, reset, system update and merchant credentials. Every operation returns void,
 * so callers learn outcomes only through the four events and the TerminalStatus property.
 */
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Services;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;
using Microsoft.Practices.Unity;

namespace TORDALOR.CardPresent
{
    public interface ICardPresentProcessor
    {
        void Batch(BatchRequest request);
        void Connect();
        void Disconnect();
        void Force(TransactionRequest request);
        /// <summary>
        /// The handler delegate types are nested in CardPresentProcessor, so this interface depends
        /// on that class.
        /// </summary>
        event CardPresentProcessor.BatchResponseReceivedHandler OnBatchResponseReceived;
        event CardPresentProcessor.ResetHandler OnReset;
        event CardPresentProcessor.StatusChangedHandler OnStatusChanged;
        event CardPresentProcessor.TransactionResponseReceivedHandler OnTransactionResponseReceived;
        void PreAuthorization(TransactionRequest request);
        void PreAuthorizationCompletion(TransactionRequest request);
        void Refund(TransactionRequest request);
        void Reset();
        void Sale(TransactionRequest request);
        void SetMerchantCredentials(string merchantId, string merchantKey);
        void SystemUpdate();
        TerminalStatus TerminalStatus { get; }
        void Void(TransactionRequest request);
    }
}
