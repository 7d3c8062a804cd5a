using TORDALOR.CardPresent.Logging;

namespace TORDALOR.CardPresent.Settings
{
    /// <summary>
    /// Defines the ICardPresentSettings interface
    /// </summary>
    public interface ICardPresentSettings
    {
        /// <summary>
        /// Gets the log level.
        /// </summary>
        /// <value>
        /// The log level.
        /// </value>
        LogLevel LogLevel { get; }

        /// <summary>
        /// Gets the log path.
        /// </summary>
        /// <value>
        /// The log path.
        /// </value>
        string LogPath { get; }

        /// <summary>
        /// Gets the log expiration.
        /// </summary>
        /// <value>
        /// The log expiration.
        /// </value>
        int LogExpiration { get; }

        /// <summary>
        /// Gets the module directory.
        /// </summary>
        /// <value>
        /// The module directory.
        /// </value>
        string ModuleDirectory { get; }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        string ModuleName { get; }

        /// <summary>
        /// Gets the gateway URL.
        /// </summary>
        /// <value>
        /// The gateway URL.
        /// </value>
        string GatewayUrl { get; }

        /// <summary>
        /// Gets the oauth URL.
        /// </summary>
        /// <value>
        /// The oauth URL.
        /// </value>
        string OAuthUrl { get; }

        /// <summary>
        /// Gets the software identifier.
        /// </summary>
        /// <value>
        /// The software identifier.
        /// </value>
        string SoftwareId { get; }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        void Validate();
    }
}
