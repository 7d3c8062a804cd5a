using TORDALOR.CardPresent.Transactions;

namespace TORDALOR.CardPresent.Services
{
  /// <summary>
  /// Gets instances of transaction services.
  /// </summary>
  public interface ITransactionServiceFactory
  {
    /// <summary>
    /// Gets a transaction service.
    /// </summary>
    /// <param name="terminal">The terminal instance associated with the transaction.</param>
    /// <returns>An instance of <see cref="ITransactionService"/>.</returns>
    ITransactionService GetTransactionService(Terminals.ITerminal terminal);
  }
}
