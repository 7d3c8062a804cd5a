namespace TORDALOR.CardPresent.Terminals
{
  /// <summary>
  /// Gets POS terminal instances.
  /// </summary>
  public interface ITerminalFactory
  {
    /// <summary>
    /// Gets an instance of an <see cref="ITerminal"/>.
    /// </summary>
    /// <param name="terminalId">The terminal identifier.</param>
    /// <returns>An instance of the <see cref="ITerminal"/>.</returns>
    ITerminal GetTerminal(string terminalId);
  }
}
