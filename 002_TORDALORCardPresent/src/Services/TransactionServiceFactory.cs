/*
 * Picks a transaction service for a terminal by the interface it implements. Each service is
 * resolved from DependencyManager with the terminal passed under the name "terminal".
 */
using System.Collections.Generic;
using TORDALOR.CardPresent.Terminals;
namespace TORDALOR.CardPresent.Services
{
    internal class TransactionServiceFactory : ITransactionServiceFactory
    {
        ITransactionService ITransactionServiceFactory.GetTransactionService(ITerminal terminal)
        {
            // IFullTerminal is tested first, so a terminal implementing both interfaces gets the
            // full service.
            if (terminal is IFullTerminal)
                return DependencyManager.Resolve<FullTransactionService>(new[] { new KeyValuePair<string, object>("terminal", terminal) });
            else if (terminal is IPartialTerminal)
                return DependencyManager.Resolve<PartialTransactionService>(new[] { new KeyValuePair<string, object>("terminal", terminal) });
            // A terminal implementing neither interface, or a null terminal, yields null, so
            // callers must check the result.
            return null;
        }
    }
}
