/*
 * Severity of one log entry, ordered from Verbose (0) to Critical (4), stored as a short.
 */
namespace TORDALOR.CardPresent.Logging
{
	public enum LogSeverity : short
	{
		Verbose,
		Information,
		Warning,
		Error,
		Critical,
	}
}
