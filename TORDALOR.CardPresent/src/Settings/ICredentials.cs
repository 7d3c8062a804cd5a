namespace TORDALOR.CardPresent.Settings
{
    /// <summary>
    /// Defines the ICredential interface
    /// </summary>
    public interface ICredentials
    {
        /// <summary>
        /// Gets the client id.
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        string ClientId { get; }

        /// <summary>
        /// Gets the client key.
        /// </summary>
        /// <value>
        /// The client key.
        /// </value>
        string ClientKey { get; }

        /// <summary>
        /// Gets the gateway id.
        /// </summary>
        /// <value>
        /// The gateway id.
        /// </value>
        string GatewayId { get; }

        /// <summary>
        /// Gets the gateway key.
        /// </summary>
        /// <value>
        /// The gateway key.
        /// </value>
        string GatewayKey { get; }

        /// <summary>
        /// Returns True if ClientId, ClientKey, GatewayId and GatewayKey are not null or empty, otherwise returns False
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        bool IsValid { get; }

        /// <summary>
        /// Updates the specified client identifier.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="clientKey">The client key.</param>
        /// <param name="gatewayId">The gateway identifier.</param>
        /// <param name="gatewayKey">The gateway key.</param>
        void Update(string clientId, string clientKey, string gatewayId, string gatewayKey);
    }
}
