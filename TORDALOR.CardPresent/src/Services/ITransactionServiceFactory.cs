using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// This factory selects an ITransactionService for a given ITerminal, so that transaction
    /// handling can vary by terminal.
    /// </summary>
    public interface ITransactionServiceFactory
    {
        /// <summary>
        /// Gets the transaction service.
        /// </summary>
        /// <param name="terminal">The terminal.</param>
        /// <returns></returns>
        ITransactionService GetTransactionService(ITerminal terminal);
    }
}
