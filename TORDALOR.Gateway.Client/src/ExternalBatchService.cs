/*
 * Handles bankcard batches settled outside the gateway. CloseBatchAsync posts the batch date to
 * the external batches endpoint and returns the settlement result, and GetSummary reads settlement
 * processing data with a GET on the same URL. Neither call sends system info.
 */
using System;
using System.Threading.Tasks;

using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Bankcard;
using TORDALOR.Gateway.Models.Settlement;

namespace TORDALOR.Gateway.Client
{
    public class ExternalBatchService
    {
        private string url;

        private string clientId;
        private string clientKey;

        internal ExternalBatchService(string gatewayUrl, string clientId, string clientKey)
        {
            url = $@"{gatewayUrl}/Bankcard/Batches/External";

            this.clientId = clientId;
            this.clientKey = clientKey;
        }

        public async Task<SettlementResult> CloseBatchAsync(string accessToken, DateTime date, GatewayCredentials gatewayCredentials = null)
        {
            // Only the date is set; the request is built here so that callers pass just a
            // DateTime.
            var request = new ExternalBatchRequest()
            {
                Date = date
            };

            return await HttpUtility.PostAsync<ExternalBatchRequest, SettlementResult>(url, request, null, clientId, clientKey, accessToken, gatewayCredentials);
        }

        public async Task<SettlementProcessingData> GetSummary(string accessToken, GatewayCredentials gatewayCredentials = null)
        {
            return await HttpUtility.GetAsync<SettlementProcessingData>(url, clientId, clientKey, accessToken, gatewayCredentials);
        }
    }
}
