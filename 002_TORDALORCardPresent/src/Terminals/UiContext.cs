namespace TORDALOR.CardPresent.Terminals
{
  /// <summary>
  /// Context values start at zero; Execute is the default when unset.
  /// </summary>
  internal enum UIContext
  {
    /// <summary>
    /// Execute Context.
    /// </summary>
    Execute = 0,

    /// <summary>
    /// Install Context for Authenticode check during an install.
    /// </summary>
    Install = 1
  }
}
