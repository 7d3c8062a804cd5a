using System;
using System.Runtime.InteropServices;
using TORDALOR.CardPresent.API.Terminals;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// This is the COM-facing contract. SetCredentials, implemented on CardPresentService, is not
    /// part of it, so COM clients can only reach the split client and merchant setters.
    /// </summary>
    [ComVisible(true)]
    [Guid("F818AC9D-D32D-404A-8EBA-94650487E06E")]
    public interface ICardPresentService
    {
        /// <summary>
        /// Initializes the API.
        /// </summary>
        /// <param name="credentials">The credentials dictionary</param>
        /// <param name="apiSettings">The API settings.</param>
        /// <param name="terminalSettings">The terminal settings.</param>
        void Initialize(IApiDictionary credentials, IApiDictionary apiSettings, IApiDictionary terminalSettings);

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
        /// Commences connecting to the card processing terminal.
        /// </summary>
        void Connect();

        /// <summary>
        /// Commences disconnecting from the card processing terminal.
        /// </summary>
        void Disconnect();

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
        ITerminalStatus TerminalStatus { get; }

        /// <summary>
        /// Commences resetting the active transaction.
        /// </summary>
        void Reset();

        /// <summary>
        /// Commences rebooting the card processing terminal.
        /// </summary>
        void RebootTerminal();

        /// <summary>
        /// Commences processing a Sale transaction.
        /// </summary>
        /// <param name="transactionData">The request data.</param>
        void Sale(IApiDictionary transactionData);

        /// <summary>
        /// Commences processing a Refund transaction.
        /// </summary>
        /// <param name="transactionData">The request data.</param>
        void Refund(IApiDictionary transactionData);

        /// <summary>
        /// Commences processing a Void transaction.
        /// </summary>
        /// <param name="transactionData">The request data.</param>
        void Void(IApiDictionary transactionData);

        /// <summary>
        /// Commences processing a Force transaction.
        /// </summary>
        /// <param name="transactionData">The request data.</param>
        void Force(IApiDictionary transactionData);

        /// <summary>
        /// Commences processing a PreAuthorization transaction.
        /// </summary>
        /// <param name="transactionData">The request data.</param>
        void PreAuthorization(IApiDictionary transactionData);

        /// <summary>
        /// Commences processing a PreAuthorizationCompletion transaction.
        /// </summary>
        /// <param name="transactionData">The request data.</param>
        void PreAuthorizationCompletion(IApiDictionary transactionData);

        /// <summary>
        /// Commences closing a batch.
        /// </summary>
        /// <param name="batchData">The request data.</param>
        void Batch(IApiDictionary batchData);

        /// <summary>
        /// Commences inquiring about a specific batch.
        /// </summary>
        void BatchInquiry();
    }
}
