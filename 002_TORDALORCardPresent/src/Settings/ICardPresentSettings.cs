using TORDALOR.CardPresent.Logging;

namespace TORDALOR.CardPresent.Settings
{
  /// <summary>
  /// Card Present settings.
  /// </summary>
  public interface ICardPresentSettings
  {
    /// <summary>
    /// Gets the log level.
    /// </summary>
    LogLevel LogLevel { get; }

    /// <summary>
    /// Gets the log path.
    /// </summary>
    string LogPath { get; }

    /// <summary>
    /// Gets the log expiration.
    /// </summary>
    int LogExpiration { get; }

    /// <summary>
    /// Gets the module directory.
    /// </summary>
    string ModuleDirectory { get; }

    /// <summary>
    /// Gets the module name.
    /// </summary>
    string ModuleName { get; }

    /// <summary>
    /// Gets the endpoint for the gateway.
    /// </summary>
    string GatewayUrl { get; }

    /// <summary>
    /// Gets the endpoint for the authentication service.
    /// </summary>
    string OAuthUrl { get; }

    /// <summary>
    /// Gets the software identifier.
    /// </summary>
    string SoftwareId { get; }

    /// <summary>
    /// Validates this instance.
    /// </summary>
    void Validate();
  }
}
