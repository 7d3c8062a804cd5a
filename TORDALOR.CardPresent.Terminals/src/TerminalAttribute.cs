using System;

namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Associates a card terminal identifier a particular terminal implementation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
	public class TerminalAttribute : Attribute
	{
		public string TerminalId { get; private set; }

		/// <summary>
		/// A terminal identifier maps to a class or property, and only one attribute is allowed per
		/// target.
		/// </summary>
		public TerminalAttribute(string terminalId)
		{
			TerminalId = terminalId;
		}
	}
}
