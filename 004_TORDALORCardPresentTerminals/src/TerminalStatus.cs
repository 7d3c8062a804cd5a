namespace TORDALOR.CardPresent.Terminals
{
	public enum TerminalStatusCode
	{
		NotConnected,

		Connected,

		Connecting,

		Disconnecting,

		Disconnected
	}

	/// <summary>
	/// Message adds text to the StatusCode for the UI status callback.
	/// </summary>
	public class TerminalStatus
	{
		public TerminalStatusCode StatusCode { get; set; }
		public string Message { get; set; }
	}
}
