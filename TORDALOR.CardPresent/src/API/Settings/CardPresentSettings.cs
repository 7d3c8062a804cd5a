using System;
using System.IO;
using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Settings;

namespace TORDALOR.CardPresent.API.Settings
{
    /// <seealso cref="TORDALOR.CardPresent.Settings.ICardPresentSettings" />
    public class CardPresentSettings : ICardPresentSettings
    {
        /// <summary>
        /// Gets or sets the log path.
        /// </summary>
        /// <value>
        /// The log path.
        /// </value>
        [DictionaryKey("Log.Directory", required: true)]
        public string LogPath { get; set; }

        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        /// <value>
        /// The log level.
        /// </value>
        [DictionaryKey("Log.Level", "Info")]
        public LogLevel LogLevel { get; set; }

        /// <summary>
        /// Gets or sets the log expiration.
        /// </summary>
        /// <value>
        /// The log expiration.
        /// </value>
        [DictionaryKey("Log.Expiration", "30")]
        public int LogExpiration { get; set; }

        /// <summary>
        /// Gets or sets the module directory.
        /// </summary>
        /// <value>
        /// The module directory.
        /// </value>
        [DictionaryKey("Terminal.Module.Directory", required: true)]
        public string ModuleDirectory { get; set; }

        /// <summary>
        /// Gets or sets the module name.
        /// </summary>
        /// <value>
        /// The module name.
        /// </value>
        [DictionaryKey("Terminal.Module.Name", required: true)]
        public string ModuleName { get; set; }

        /// <summary>
        /// Gets or sets the software id.
        /// </summary>
        /// <value>
        /// The software id.
        /// </value>
        [DictionaryKey("Software.Id", required: true)]
        public string SoftwareId { get; set; }

        /// <summary>
        /// Gets or sets the gateway url.
        /// </summary>
        /// <value>
        /// The gateway url.
        /// </value>
        [DictionaryKey("Gateway.Url", required: true)]
        public string GatewayUrl { get; set; }

        /// <summary>
        /// Gets or sets the OAuth url.
        /// </summary>
        /// <value>
        /// The OAuth url.
        /// </value>
        [DictionaryKey("Authentication.Url", required: true)]
        public string OAuthUrl { get; set; }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// ApiSettings: The log path '{0}' could not be found
        /// or
        /// ApiSettings: The module directory '{0}' could not be found
        /// </exception>
        public void Validate()
        {
            // Both directories must already exist. Validate does not create the log directory or
            // the module directory.
            if (!Directory.Exists(LogPath))
                throw new ArgumentException(string.Format("ApiSettings: The log path '{0}' could not be found", LogPath));

            // The module directory is checked only for existence. ModuleName is not checked
            // against any file in it.
            if (!Directory.Exists(ModuleDirectory))
                throw new ArgumentException(string.Format("ApiSettings: The module directory '{0}' could not be found", ModuleDirectory));
        }
    }
}
