using System.Diagnostics.CodeAnalysis;

namespace TORDALOR.CardPresent.Terminals
{
    /// <summary>
    /// Defines the ITerminalFactory interface
    /// </summary>
    public interface ITerminalFactory
    {
        /// <summary>
        /// Gets the terminal.
        /// </summary>
        /// <param name="terminalId">The terminal id.</param>
        /// <returns></returns>
        ITerminal GetTerminal(string terminalId);
    }
}
