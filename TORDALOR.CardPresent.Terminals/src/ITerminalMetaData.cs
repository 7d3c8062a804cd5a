/*
 * Exposes a terminal's read-only TerminalId and TerminalName strings.
 */
namespace TORDALOR.CardPresent.Terminals
{
    public interface ITerminalMetaData
    {
        string TerminalId { get; }
        string TerminalName { get; }
    }
}
