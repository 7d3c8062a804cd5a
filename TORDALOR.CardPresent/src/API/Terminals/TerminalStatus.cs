using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace TORDALOR.CardPresent.API.Terminals
{
    /// <summary>
    /// Defines the ITerminalStatus interface
    /// </summary>
    [ComVisible(true)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [Guid("44BD21E3-E68C-4441-86B4-EEF3CE2B29DB")]
    public interface ITerminalStatus
    {
        /// <summary>
        /// Gets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        int StatusCode { get; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        string Message { get; }
    }

    /// <summary>
    /// Implements the ITerminalStatus interface
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ITerminalStatusEvents))]
    [Guid("9519DF07-85B8-4F5C-B27C-9FB46820AF14")]
    public class TerminalStatus : ITerminalStatus
    {
        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        public int StatusCode { get; set; }
       
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }
    }
}
