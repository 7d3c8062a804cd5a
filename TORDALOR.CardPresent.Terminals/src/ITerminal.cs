using System;
using System.Threading.Tasks;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Defines the interface that encompasses the core capabilities of a card terminal that 
	/// needs to communication directly to the payment gateway.
	/// </summary>
	public interface ITerminal : IDisposable
	{
		/// <summary>
		/// Connects to the physical card terminal
		/// </summary>
		/// <param name="statusChangedCallback">Callback used to update the status text in the UI</param>
		/// <param name="resetCallback">Callback used to reset the terminal</param>
		/// <param name="terminalSettings">The configured settings for the terminal</param>
		/// <param name="logService">Log Service</param>
		Task ConnectAsync(Action statusChangedCallback, Action resetCallback, ISettings terminalSettings, Logging.ILogService logService);

		/// <summary>
		/// Signals the transaction controller to cancel pending terminal or messaging transactions
		/// and complete any clean up operations.
		/// </summary>
		void Disconnect();

		/// <summary>
		/// Gets the current connection status of the card terminal.
		/// </summary>
		TerminalStatus Status { get; }

		/// <summary>
		/// Resets the terminal
		/// </summary>
		void Reset();
	}
}
