/*
 * Picks the transaction service for a terminal by testing its interfaces in order: full, then
 * partial, then swipe. A terminal matching none gets null. The terminal is handed to the resolver
 * under the name "terminal", which matches PartialTransactionService's constructor parameter.
 * Order decides the choice when a terminal implements more than one interface.
 */
using System.Collections.Generic;
using Unity;

using TORDALOR.CardPresent.Logging;
using t = TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Services
{
    class TransactionServiceFactory : ITransactionServiceFactory
    {   
        ITransactionService ITransactionServiceFactory.GetTransactionService(t.ITerminal terminal)
        {
            if(terminal is t.IFullTerminal)
                return DependencyManager.Resolve<FullTransactionService>(new KeyValuePair<string,object>("terminal", terminal));
            else if (terminal is t.IPartialTerminal)
                return DependencyManager.Resolve<PartialTransactionService>(new KeyValuePair<string,object>("terminal", terminal));
            else if (terminal is t.ISwipeTerminal)
                return DependencyManager.Resolve<FullTransactionSwipeService>(new KeyValuePair<string,object>("terminal", terminal));

            return null;
        }
    }
}
