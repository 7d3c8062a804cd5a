/*
 * Log verbosity thresholds, ordered from None (0) up to Debug (3).
 */
namespace TORDALOR.CardPresent.Logging
{
	public enum LogLevel : int
	{
		None = 0,
		Error,
		Info,
		Debug
	}
}
