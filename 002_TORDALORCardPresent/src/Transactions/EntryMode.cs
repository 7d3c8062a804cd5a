namespace TORDALOR.CardPresent.Transactions
{
  /// <summary>
  /// Card entry mode.
  /// </summary>
  public enum EntryMode
  {
    /// <summary>
    /// Contact chip.
    /// </summary>
    CHP,

    /// <summary>
    /// Contact-less.
    /// </summary>
    CLS,

    /// <summary>
    /// Fallback swipe to chip.
    /// </summary>
    FBS,

    /// <summary>
    /// Swipe.
    /// </summary>
    SWP,

    /// <summary>
    /// Manual entry.
    /// </summary>
    MAN
  }
}
