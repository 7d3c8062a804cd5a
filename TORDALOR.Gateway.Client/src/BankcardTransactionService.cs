/*
 * Drives the bankcard transaction lifecycle against the gateway's card transactions endpoint. A
 * new transaction is posted to the base URL, and later capture, void and refund calls target
 * '{url}/{reference}' for the transaction the gateway returned. Capture and void send PATCH
 * requests built here, while new transactions and refunds post models the caller builds. All
 * requests go through HttpUtility with the client id and key stored at construction.
 */
using System.Threading.Tasks;
using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Bankcard;

namespace TORDALOR.Gateway.Client
{
    public class BankcardTransactionService
    {
        private string url;

        private string clientId;
        private string clientKey;

        internal BankcardTransactionService(string gatewayUrl, string clientId, string clientKey)
        {
            url = $@"{gatewayUrl}/Bankcard/Transactions";

            this.clientId = clientId;
            this.clientKey = clientKey;
        }

        public async Task<BankcardResult> ProcessNewTransaction(string accessToken, BankcardProcessingRequest request, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            return await HttpUtility.PostAsync<BankcardProcessingRequest, BankcardResult>(
                url, request, systemInfo, clientId, clientKey, accessToken, gatewayCredentials);
        }

        /// <summary>
        /// Sends the amounts to settle together with the Capture code as a PATCH; because nulls are
        /// left out when serialized, a null amounts object leaves only the code in the body.
        /// </summary>
        public async Task ProcessCapture(string accessToken, string reference, RetailTransactionAmount amounts, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            await HttpUtility.PatchAsync($"{url}/{reference}", new BankcardUpdateRequest()
            {
                Amounts = amounts,
                TransactionCode = TransactionCode.Capture
            },
            systemInfo,
            clientId,
            clientKey,
            accessToken,
            gatewayCredentials);
        }

        /// <summary>
        /// The rejection code and EMV tags are optional; when they are null they are left out of
        /// the JSON, so a plain void body holds just the Void code.
        /// </summary>
        public async Task VoidTransaction(string accessToken, string reference, EmvRejectionCode? rejectionCode = null, string tags = null, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            await HttpUtility.PatchAsync(
                $"{url}/{reference}",
                new BankcardUpdateRequest()
                {
                    TransactionCode = TransactionCode.Void,
                    EmvRejectionCode = rejectionCode,
                    EmvTags = tags
                }, systemInfo, clientId, clientKey, accessToken, gatewayCredentials);
        }

        /// <summary>
        /// The CreditByReference code is forced onto the caller's request object, changing it. The refund is
        /// posted as a new action under the original reference.
        /// </summary>
        public async Task<BankcardResult> RefundTransaction(string accessToken, string reference, BankcardRefundRequest request, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            request.TransactionCode = TransactionCode.CreditByReference; 
            // The reference is joined with '/' by plain concatenation, so a null reference gives a
            // URL that ends in '/'.
            return await HttpUtility.PostAsync<BankcardRefundRequest, BankcardResult>(
                url + "/" + reference, request, systemInfo, clientId, clientKey, accessToken, gatewayCredentials);
        }
    }
}
