/*
 * Sends ACH virtual check sale, void and refund requests to the gateway's ACH transactions
 * endpoint. Each call passes the stored client id and key, the caller's access token, and the
 * optional system info and gateway credentials to HttpUtility. HttpUtility signs and sends the
 * request and throws GatewayException when it fails.
 */
using System;
using System.Threading.Tasks;

using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.VirtualCheck;

namespace TORDALOR.Gateway.Client
{
    public class ACHTransactionService
    {
        /// <summary>
        /// Base endpoint built from the trimmed gateway URL; void and refund append '/{reference}'
        /// to it.
        /// </summary>
        private string url;
        private string clientId;
        private string clientKey;

        internal ACHTransactionService(string gatewayUrl, string clientId, string clientKey)
        {
            url = $"{gatewayUrl}/ACH/Transactions";
            this.clientId = clientId;
            this.clientKey = clientKey;
        }

        public async Task<VirtualCheckResult> ProcessNewTransaction(string accessToken, VirtualCheckProcessingRequest request, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            return await HttpUtility.PostAsync<VirtualCheckProcessingRequest, VirtualCheckResult>(
                url, request, systemInfo, clientId, clientKey, accessToken, gatewayCredentials);
        }

        /// <summary>
        /// Voids by sending a PATCH to the transaction's own URL with only the Void code; null
        /// fields are dropped when the body is serialized, so no amounts are sent.
        /// </summary>
        public async Task VoidTransaction(string accessToken, string reference, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            await HttpUtility.PatchAsync(
                $"{url}/{reference}",
                new VirtualCheckUpdateRequest()
                {
                    TransactionCode = TransactionCode.Void
                }, systemInfo, clientId, clientKey, accessToken, gatewayCredentials);
        }

        /// <summary>
        /// Overwrites any code the caller set with CreditByReference, and changes the caller's request object
        /// in place before it is posted.
        /// </summary>
        public async Task<VirtualCheckResult> RefundTransaction(string accessToken, string reference, VirtualCheckRefundRequest request, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            // Set before posting so that the request body, and the HMAC computed over that body,
            // both carry the refund code.
            request.TransactionCode = TransactionCode.CreditByReference;
            return await HttpUtility.PostAsync<VirtualCheckRefundRequest, VirtualCheckResult>(
                $"{url}/{reference}", request, systemInfo, clientId, clientKey, accessToken, gatewayCredentials);
        }
    }
}
