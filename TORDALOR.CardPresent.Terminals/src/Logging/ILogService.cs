/*
 * Three-level logger passed to ConnectAsync; each method takes a message plus params arguments.
 */
namespace TORDALOR.CardPresent.Terminals.Logging
{
	public interface ILogService
	{
		void LogDebug(string message, params object[] args);

		void LogInfo(string message, params object[] args);

		void LogError(string message, params object[] args);
	}
}
