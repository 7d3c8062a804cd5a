namespace TORDALOR.CardPresent.Logging
{
    /// <summary>
    /// Defines acceptable log levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// No logging will be done
        /// </summary>
        None = 0,

        /// <summary>
        /// Only error logging will be done
        /// </summary>
        Error = 1,

        /// <summary>
        /// Information and error logging will be done
        /// </summary>
        Info = 2,

        /// <summary>
        /// Debug, Information and error logging will be done
        /// </summary>
        Debug = 3
    }
}
