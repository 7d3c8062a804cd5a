namespace TORDALOR.Gateway.Client
{
    /// <summary>
    /// Gateway-level identity; when supplied, it is sent as JSON in both the User and
    /// TORDALOR-Merchant headers.
    /// </summary>
    public class GatewayCredentials
    {
        public string GatewayId { get; private set; }
        public string GatewayKey { get; private set; }

        public GatewayCredentials(string id, string key)
        {
            GatewayId = id;
            GatewayKey = key;
        }
    }
}
