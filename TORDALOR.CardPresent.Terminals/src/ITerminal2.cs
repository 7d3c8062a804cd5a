namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Kept apart from ITerminal, so only terminals able to reboot implement it.
	/// </summary>
	public interface ITerminal2
	{
		/// <summary>
		/// Reboots the terminal
		/// </summary>
		void RebootTerminal();
	}
}
