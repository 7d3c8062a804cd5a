/*
 * Report of an external transaction: card data, approval flag, processing result, amounts, codes,
 * identifiers and date. Every request property is also logged, because the log object is the
 * instance itself.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.Models.Attributes;

    public class ExternalTransaction : IExternalTransaction, ILoggableRequest
    {

        [SimpleText]
        public string PostalCode { get; set; }

        public BankcardData CardData { get; set; }

        public bool Approved { get; set; }

        public ProcessingResult ProcessingResult { get; set; }

        [ExtendedText]
        public string OrderNumber { get; set; }

        [SimpleText]
        public string AvsResult { get; set; }

        /// <summary>
        /// EnumDataType rejects a value that is not a defined member of TransactionCode, such as an
        /// out-of-range integer cast to the enum.
        /// </summary>
        [Required, EnumDataType(typeof(TransactionCode))]
        public TransactionCode TransactionCode { get; set; }

        /// <summary>
        /// Required here, and Total inside ExternalTransactionAmount is required as well.
        /// </summary>
        [Required]
        public ExternalTransactionAmount Amounts { get; set; }

        [SimpleText]
        public string CardType { get; set; }

        [SimpleText]
        public string TransactionId { get; set; }

        [SimpleText]
        public string DeviceId { get; set; }

        [SimpleText]
        public string FrontEndToken { get; set; }

        [Required, EnumDataType(typeof(TransactionType))]
        public TransactionType TransactionType { get; set; }

        public DateTime TransactionDate { get; set; }

        [SimpleText]
        public string TerminalReference { get; set; }

        /// <summary>
        /// Public rather than explicit, so it can be called without casting to ILoggableRequest. It
        /// returns the object itself whatever isTestMode is.
        /// </summary>
        public object GetLogObject(bool isTestMode) => this;
    }
}
