/*
 * Records and updates bankcard transactions processed outside the gateway. InsertTransaction posts
 * a new record and returns the reference the gateway assigns. That reference then addresses later
 * PUT updates, PATCH captures and voids, and the terminal reference lookup under
 * '{url}/{reference}'. None of these calls send system info or gateway credentials, so only the
 * client id, key and access token go with them.
 */
using System.Threading.Tasks;
using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Bankcard;

namespace TORDALOR.Gateway.Client
{
    public class ExternalTransactionService
    {
        private string url;

        private string clientId;
        private string clientKey;

        internal ExternalTransactionService(string gatewayUrl, string clientId, string clientKey)
        {
            url = $@"{gatewayUrl}/Bankcard/Transactions/External";

            this.clientId = clientId;
            this.clientKey = clientKey;
        }

        public async Task<string> GetTerminalReference(string accessToken, string reference)
        {
            // string.Join inserts the separators, giving '{url}/{reference}/TerminalReference';
            // only the Reference field of the reply is returned.
            var reply = await HttpUtility.GetAsync<ExternalTransactionReference>(string.Join(@"/", url, reference, "TerminalReference"), clientId, clientKey, accessToken);
            return reply.Reference;
        }

        public async Task<string> InsertTransaction(string accessToken, ExternalTransaction transaction)
        {
            var created = await HttpUtility.PostAsync<ExternalTransaction, ExternalTransactionReference>(url, transaction, null, clientId, clientKey, accessToken);
            return created.Reference;
        }

        public async Task UpdateTransaction(string accessToken, string reference, ExternalTransaction transaction)
        {
            // PUT sends the full transaction model, whereas the capture and void paths send
            // partial PATCH requests.
            await HttpUtility.PutAsync(url + "/" + reference, transaction, null, clientId, clientKey, accessToken);
        }

        /// <summary>
        /// The request is sent with TransactionCode set to Capture, whatever the caller set.
        /// </summary>
        public async Task UpdateAsCapture(string accessToken, string reference, ExternalTransactionUpdateRequest request)
        {
            request.TransactionCode = TransactionCode.Capture;
            await HttpUtility.PatchAsync(url + "/" + reference, request, null, clientId, clientKey, accessToken);
        }

        public async Task UpdateAsVoid(string accessToken, string reference, string terminalReference)
        {
            // This local url shadows the field, so the field is read through this.url.
            var url = $"{this.url}/{reference}";
            var request = new ExternalTransactionUpdateRequest() { TransactionCode = TransactionCode.Void, TerminalReference = terminalReference };
            await HttpUtility.PatchAsync(url, request, null, clientId, clientKey, accessToken);
        }
        
    }
}
