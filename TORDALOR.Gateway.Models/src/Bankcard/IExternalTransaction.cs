using System;

namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Read-only view of a transaction recorded outside this request flow. It gives the amounts,
    /// approval flag, AVS result, card data and card type, device, front-end token, order and
    /// postal details. It also exposes the linked ProcessingResult, transaction code, type, date
    /// and terminal reference.
    /// </summary>
    public interface IExternalTransaction
    {
        ExternalTransactionAmount Amounts { get; }
        bool Approved { get; }
        string AvsResult { get; }
        BankcardData CardData { get; }
        string CardType { get; }
        string DeviceId { get; }
        string FrontEndToken { get; }
        string OrderNumber { get; }
        string PostalCode { get; }
        ProcessingResult ProcessingResult { get; }
        TransactionCode TransactionCode { get; }
        string TransactionId { get; }
        TransactionType TransactionType { get; }
        DateTime TransactionDate { get; }
        string TerminalReference { get; }
    }
}
