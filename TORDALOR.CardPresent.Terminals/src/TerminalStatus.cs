namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// The numbers are read by callers: 0 offline, 1 ready, 2 processing, 3 busy, 4 update required.
	/// </summary>
	public enum TerminalStatusCode
	{
		Offline = 0,

		Ready = 1,

		Processing = 2,

		Busy = 3,

		UpdateRequired = 4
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
