using System.Diagnostics.CodeAnalysis;

namespace TORDALOR.CardPresent.Logging
{
    /// <summary>
    /// Defines acceptable log severity levels.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum LogSeverity : short
    {
        /// <summary>
        /// The verbose log level
        /// </summary>
        Verbose = 0,

        /// <summary>
        /// The informational log level
        /// </summary>
        Information = 1,

        /// <summary>
        /// The warning log level
        /// </summary>
        Warning = 2,

        /// <summary>
        /// The error log level
        /// </summary>
        Error = 3,

        /// <summary>
        /// The critical log level
        /// </summary>
        Critical = 4
    }
}
