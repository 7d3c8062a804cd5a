using TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.CardPresent.Logging
{
    /// <seealso cref="ILogService" />
    public interface ILogger : ILogService
    {
        /// <summary>
        /// Logs the debug.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        void LogDebug(string message, params object[] args);

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        void LogError(string message, params object[] args);

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        void LogInfo(string message, params object[] args);
    }
}
