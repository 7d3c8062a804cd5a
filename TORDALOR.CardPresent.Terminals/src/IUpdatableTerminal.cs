/*
 * Adds one awaitable update operation that a terminal can perform.
 */
using System.Threading.Tasks;

namespace TORDALOR.CardPresent.Terminals
{
	public interface IUpdatableTerminal
	{
		Task PerformUpdateAsync();
	}
}
