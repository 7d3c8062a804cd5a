/*
 * One request object carries every field a card-present transaction may need. These are amounts, a
 * healthcare breakdown, a level-2 customer number, order and reference ids, manual card data and
 * vault token options, each mapped to a dictionary key. It implements four request interfaces. Its
 * Force and HealthCare views return this same instance.
 */
using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    /// <summary>
    /// Encapsulates request details for a card-present transaction.
    /// </summary>
    public class TransactionRequest : ITransactionRequest, IHealthCareTransactionRequest, IForceTransactionRequest, ICaptureRequest
    {

        [DictionaryKey("Transaction.Amount")]
        public decimal Amount { get; set; }

        [DictionaryKey("Transaction.Healthcare.ClinicAmount")]
        public decimal ClinicAmount { get; set; }

        [DictionaryKey("Transaction.Level2.CustomerNumber")]
        public string CustomerNumber { get; set; }

        [DictionaryKey("Transaction.Healthcare.DentalAmount")]
        public decimal DentalAmount { get; set; }

        /// <summary>
        /// Unlike the decimal amounts around it, this is an int; it reads 0 when not set.
        /// </summary>
        [DictionaryKey("Transaction.Healthcare.IIAS")]
        public int HealthCareIIAS { get; set; }

        [DictionaryKey("Transaction.Healthcare.HealthcareAmount")]
        public decimal HealthcareAmount { get; set; }

        [DictionaryKey("Transaction.OrderNumber")]
        public string OrderNumber { get; set; }

        [DictionaryKey("Transaction.Healthcare.PrescriptionAmount")]
        public decimal PrescriptionAmount { get; set; }

        [DictionaryKey("Transaction.TaxAmount")]
        public decimal TaxAmount { get; set; }

        /// <summary>
        /// TipAmount is the only nullable amount, so an unset tip stays distinct from a tip of
        /// zero; the other amounts default to 0.
        /// </summary>
        [DictionaryKey("Transaction.TipAmount")]
        public decimal? TipAmount { get; set; }

        [DictionaryKey("Transaction.ShippingAmount")]
        public decimal ShippingAmount { get; set; }

        /// <summary>
        /// Reference and TransactionId use the same keys as the matching TransactionResponse
        /// properties.
        /// </summary>
        [DictionaryKey("Transaction.Reference")]
        public string Reference { get; set; }

        [DictionaryKey("Transaction.Id")]
        public string TransactionId { get; set; }
        
        [DictionaryKey("Transaction.Healthcare.VisionAmount")]
        public decimal VisionAmount { get; set; }

        [DictionaryKey("Transaction.ApprovalCode")]
        public string AuthorizationCode { get; set; }

        [DictionaryKey("Transaction.CardNumber")]
        public string CardNumber { get; set; }

        [DictionaryKey("Transaction.CardExpirationDate")]
        public string ExpirationDate { get; set; }

        [DictionaryKey("Transaction.Vault.CreateToken")]
        public bool CreateVaultToken { get; set; }

        [DictionaryKey("Transaction.Vault.Token")]
        public string VaultToken { get; set; }

        /// <summary>
        /// Returns this object, so the Force view and the request share the same fields; there is
        /// no separate force object to create or keep in sync.
        /// </summary>
        IForceTransactionRequest ITransactionRequest.Force
        {
            get { return this; }
        }

        /// <summary>
        /// Works the same way as Force: the healthcare view is this request, so the healthcare
        /// amounts and IIAS value are its own properties.
        /// </summary>
        IHealthCareTransactionRequest ITransactionRequest.HealthCare
        {
            get { return this; }
        }
    }
}
