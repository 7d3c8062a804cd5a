using System;
using System.Threading.Tasks;
using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Settlement;

namespace TORDALOR.Gateway.Client
{
    /// <summary>
    /// Settles the current batch, choosing the card or ACH batch endpoint from the request.
    /// </summary>
    public class BatchService
    {
        private string bankcardBatchUrl;
        private string achBatchUrl;
        private string clientId;
        private string clientKey;

        internal BatchService(string gatewayUrl, string clientId, string clientKey)
        {
            bankcardBatchUrl = $"{gatewayUrl}/Bankcard/Batches";
            achBatchUrl = $"{gatewayUrl}/ACH/Batches";
            this.clientId = clientId;
            this.clientKey = clientKey;
        }

        /// <summary>
        /// Any settlement type other than ACH goes to the bankcard batch URL, so a new type would
        /// settle as a card batch. A null timeout keeps the HttpClient default.
        /// </summary>
        public async Task<SettlementResult> SettleBatch(string accessToken, SettlementRequest settlementRequest, TimeSpan? timeout = null, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            var url = settlementRequest.SettlementType == SettlementType.ACH ? achBatchUrl : bankcardBatchUrl;
            return await HttpUtility.PostAsync<SettlementRequest, SettlementResult>($"{url}/Current", settlementRequest, systemInfo, clientId, clientKey, accessToken, gatewayCredentials, timeout);
        }
    }
}
