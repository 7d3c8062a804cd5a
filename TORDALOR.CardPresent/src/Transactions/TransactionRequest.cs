/*
 * Request data for a card transaction. One class implements the general, healthcare, force and
 * capture request interfaces. Each mapped property names its dictionary key through DictionaryKey.
 * The healthcare and force views of ITransactionRequest return this same object, so a value set
 * through any interface is visible through all of them.
 */
using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    /// <summary>
    /// A single instance can be passed wherever any of these five interfaces is expected.
    /// </summary>
    public class TransactionRequest : IClientRequest, ITransactionRequest, IHealthCareTransactionRequest, IForceTransactionRequest, ICaptureRequest
    {
        [DictionaryKey("Transaction.Amount")]
        public decimal Amount { get; set; }

        [DictionaryKey("Transaction.Healthcare.ClinicAmount")]
        public decimal ClinicAmount { get; set; }


        [DictionaryKey("Transaction.Level2.CustomerNumber")]
        public string CustomerNumber { get; set; }

        [DictionaryKey("Transaction.Healthcare.DentalAmount")]
        public decimal DentalAmount { get; set; }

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
        /// The only nullable amount in the request, so an unset tip differs from 0; the other
        /// decimal amounts default to 0.
        /// </summary>
        [DictionaryKey("Transaction.TipAmount")]
        public decimal? TipAmount { get; set; }

        [DictionaryKey("Transaction.ShippingAmount")]
        public decimal ShippingAmount { get; set; }

        [DictionaryKey("Transaction.Reference")]
        public string Reference { get; set; }
        /// <summary>
        /// Maps to Transaction.Id, the same key that TransactionResponse.TransactionId uses.
        /// </summary>
        [DictionaryKey("Transaction.Id")]
        public string TransactionId { get; set; }

        [DictionaryKey("Transaction.Healthcare.VisionAmount")]
        public decimal VisionAmount { get; set; }

        /// <summary>
        /// Authorization code provided by authorizing card issuer
        /// </summary>
        [DictionaryKey("Transaction.ApprovalCode")]
        public string AuthorizationCode { get; set; }

        [DictionaryKey("Transaction.CardNumber")]
        public string CardNumber { get; set; }

        /// <summary>
        /// The property name differs from its key, Transaction.CardExpirationDate; the key is what
        /// DictionaryKey records.
        /// </summary>
        [DictionaryKey("Transaction.CardExpirationDate")]
        public string ExpirationDate { get; set; }

        /// <summary>
        /// A plain bool, so it defaults to false when not set.
        /// </summary>
        [DictionaryKey("Transaction.Vault.CreateToken")]
        public bool CreateVaultToken { get; set; }

        [DictionaryKey("Transaction.Vault.VaultOperation")]
        public string VaultOperation { get; set; }

        [DictionaryKey("Transaction.Vault.Token")]
        public string VaultToken { get; set; }

        [DictionaryKey("Transaction.EncryptedSwipeData")]
        public string EncryptedSwipeData { get; set; }

        /// <summary>
        /// An int that defaults to 0 when not set.
        /// </summary>
        [DictionaryKey("Transaction.SourceID")]
        public int SourceID { get; set; }

        [DictionaryKey("Transaction.Billing.Name")]
        public string BillingName { get; set; }

        [DictionaryKey("Transaction.Billing.Street")]
        public string BillingStreet { get; set; }

        [DictionaryKey("Transaction.Billing.City")]
        public string BillingCity { get; set; }

        [DictionaryKey("Transaction.Billing.State")]
        public string BillingState { get; set; }

        [DictionaryKey("Transaction.Billing.Zipcode")]
        public string BillingZipcode { get; set; }

        [DictionaryKey("Transaction.Billing.Country")]
        public string BillingCountry { get; set; }

        // Explicit interface properties
        IForceTransactionRequest ITransactionRequest.Force => this;
        /// <summary>
        /// HealthCare and Force both return this instance rather than a separate object, so
        /// healthcare amounts and force fields live on the request itself.
        /// </summary>
        IHealthCareTransactionRequest ITransactionRequest.HealthCare => this;
    }
}
