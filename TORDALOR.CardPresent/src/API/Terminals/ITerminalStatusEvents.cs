using System.Runtime.InteropServices;

namespace TORDALOR.CardPresent.API.Terminals
{
    /// <summary>
    /// Defines the connection point for the TerminalStatus, which raises no events
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("B7D3E1F0-2A64-4E8C-A15B-6C0F9D2E4A31")]
    public interface ITerminalStatusEvents
    {
    }
}
