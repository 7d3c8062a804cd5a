/*
 * Looks up string values by key; ITerminal.ConnectAsync receives one instance.
 */
namespace TORDALOR.CardPresent.Terminals
{
	public interface ISettings
	{
		string Get(string key);
	}
}
