/*
 * Builds one instance of each gateway service from a single base URL, client id and client key,
 * and exposes them as read-only properties; callers reach every endpoint through this object.
 */
namespace TORDALOR.Gateway.Client
{
    public class GatewayService
    {
        public BankcardTransactionService BankcardTransactions { get; private set; }
        public ACHTransactionService ACHTransactions { get; private set; }
        public ExternalTransactionService ExternalTransactions { get; private set; }
        public BatchService Batches { get; private set; }
        public ExternalBatchService ExternalBatches { get; private set; }
        public DataService Data { get; private set; }
        public CardInfoService CardInfo { get; private set; }

        public GatewayService(string gatewayUrl, string clientId, string clientKey)
        {
            // Trailing slashes are removed because every service appends its own '/...' path; for
            // example, a base ending in 'gateway/' becomes 'gateway', so bankcard calls go to
            // 'gateway/Bankcard/Transactions' and not 'gateway//Bankcard/Transactions'.
            gatewayUrl = gatewayUrl.TrimEnd('/');

            BankcardTransactions = new BankcardTransactionService(gatewayUrl, clientId, clientKey);
            ACHTransactions = new ACHTransactionService(gatewayUrl, clientId, clientKey);
            Batches = new BatchService(gatewayUrl, clientId, clientKey);
            ExternalTransactions = new ExternalTransactionService(gatewayUrl, clientId, clientKey);
            ExternalBatches = new ExternalBatchService(gatewayUrl, clientId, clientKey);
            Data = new DataService(gatewayUrl, clientId, clientKey);
            CardInfo = new CardInfoService(gatewayUrl, clientId, clientKey);
        }
    }
}
