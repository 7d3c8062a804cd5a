namespace TORDALOR.CardPresent.Settings
{
  /// <summary>
  /// Credentials composed of client and gateway secrets.
  /// </summary>
  public interface ICredentials
  {
    /// <summary>
    /// Gets the client identifier.
    /// </summary>
    string ClientId { get; }

    /// <summary>
    /// Gets the client secret/key.
    /// </summary>
    string ClientKey { get; }

    /// <summary>
    /// Gets or sets the gateway identifier.
    /// </summary>
    string GatewayId { get; set; }

    /// <summary>
    /// Gets or sets the gateway secret/key.
    /// </summary>
    string GatewayKey { get; set; }
  }
}
