/*
 * Posts a card info request to the gateway's bankcard CardInfo endpoint and returns the
 * deserialized decrypted card info response, signed and sent by HttpUtility with the client
 * credentials stored at construction.
 */
using System.Net.Http;
using TORDALOR.Gateway.Models;
using System.Threading.Tasks;
using TORDALOR.Gateway.Models.Bankcard;

namespace TORDALOR.Gateway.Client
{
    public class CardInfoService
    {
        private string url;

        private string clientId;
        private string clientKey;

        internal CardInfoService(string gatewayUrl, string clientId, string clientKey)
        {
            // Built once from the trimmed gateway URL; every call uses it unchanged.
            url = $@"{gatewayUrl}/Bankcard/CardInfo";

            this.clientId = clientId;
            this.clientKey = clientKey;
        }

        public async Task<DecryptedCardInfoResponse> DecryptCardInfo(string accessToken, DecryptedCardInfoRequest request, SystemInfo systemInfo = null, GatewayCredentials gatewayCredentials = null)
        {
            return await HttpUtility.PostAsync<DecryptedCardInfoRequest, DecryptedCardInfoResponse>(
                url, request, systemInfo, clientId, clientKey, accessToken, gatewayCredentials);
        }
    }
}
