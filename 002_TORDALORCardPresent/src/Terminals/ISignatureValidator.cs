namespace TORDALOR.CardPresent.Terminals
{
  /// <summary>
  /// Signature validator.
  /// </summary>
  public interface ISignatureValidator
  {
    /// <summary>
    /// Validates the signature of the file at the specified path.
    /// </summary>
    /// <param name="filePath">The file path of the file to have its signature validated.</param>
    /// <returns><c>true</c> if the signature is valid; otherwise <c>false</c>.</returns>
    bool Validate(string filePath);
  }
}
