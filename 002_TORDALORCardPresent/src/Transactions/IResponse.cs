using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
  /// <summary>
  /// Represents a response to a card present transaction.
  /// </summary>
  internal interface IResponse
  {
    /// <summary>
    /// Gets or sets the status of the transaction.
    /// </summary>
    TransactionStatus Status { get; set; }

    /// <summary>
    /// Gets or sets a code associated with the status of the transaction.
    /// </summary>
    string Code { get; set; }

    /// <summary>
    /// Gets or sets a message associated with the code of the response.
    /// </summary>
    string Message { get; set; }
  }
}
