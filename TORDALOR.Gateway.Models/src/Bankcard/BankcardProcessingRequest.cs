using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Describes one card processing request and routes it by payment kind: ProcessingType picks
    /// Retail, Debit, ECommerce or PurchaseCard from whichever processing data is filled in.
    /// Validate checks that card details are present and that the transaction code is allowed here.
    /// GetLogObject builds a copy for logging with card, track, address and EMV data removed.
    /// DecryptorUsed is reachable only through the IDecryption interface.
    /// </summary>
    public class BankcardProcessingRequest : BankcardRequestBase, IProcessingRequest, IDecryption, IValidatableObject, ILoggableRequest
    {
        ProcessingType? IProcessingRequest.ProcessingType
        {
            get
            {
                // Level3 is tested first, so a Retail request that carries Level3 data is still
                // classed as PurchaseCard.
                if (this.Data() == null) return null;
                if (this.Data().Level3 != null)
                {
                    return ProcessingType.PurchaseCard;
                }

                if (Retail != null)
                {
                    // Within Retail, Debit data wins, so Retail with a Debit block becomes
                    // ProcessingType.Debit.
                    if (Retail.Debit != null) return ProcessingType.Debit;
                    
                    return ProcessingType.Retail;
                }

                if (ECommerce != null) return ProcessingType.ECommerce;

                // HealthCare requests are classed as Retail; when none of Level3, Retail,
                // ECommerce or HealthCare is set, the result falls through to Debit.
                if (HealthCare != null) return ProcessingType.Retail;

                return ProcessingType.Debit;
            }
        }

        /// <summary>
        /// Only these four codes pass Validate; Void, CreditByReference and Capture are rejected on
        /// this request.
        /// </summary>
        private readonly TransactionCode[] VALID_CODES = new[]
        {
            Gateway.TransactionCode.Authorization,
            Gateway.TransactionCode.Sale,
            Gateway.TransactionCode.Credit,
            Gateway.TransactionCode.Force
        };
        public BankcardProcessingRequest()
        {
            // The property is JsonIgnore, so it is not read from JSON and keeps this constructor
            // value on deserialized requests.
            IsCallFromNewEndPoint = true;
        }

        [ModuleKey("IsCallFromNewEndPoint")]
        [JsonIgnore]
        public bool IsCallFromNewEndPoint { get; set; }

        [SimpleText]
        [ModuleKey("T_UTI")]
        public string TransactionId { get; set; }

        [ExtendedText]
        [ModuleKey("KountID")]
        public string KountId { get; set; }

        public RetailProcessingData Retail { get; set; }

        public ECommerceProcessingData ECommerce { get; set; }

        public HealthCareProcessingData HealthCare { get; set; }

        public VaultRequest Vault { get; set; }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // CardInfo() returning null produces the "Retail or ECommerce" error under the name
            // "ProcessingData".
            if (this.CardInfo() == null)
            {
                yield return new ValidationResult(
                    "You must supply one and only one of the following entities: Retail or ECommerce",
                    new[] { "ProcessingData" });
            }

            if (!VALID_CODES.Contains(TransactionCode.Value))
            {
                yield return new ValidationResult(
                    "This route can be used only for Authorization, Sale, Credit, or Force",
                    new[] { nameof(TransactionCode) });
            }

            // Only Retail is checked for an authorization code, so a Force on ECommerce or
            // HealthCare data is not held to this rule.
            if (TransactionCode.Value == Gateway.TransactionCode.Force &&
                Retail != null &&
                string.IsNullOrWhiteSpace(Retail.AuthorizationCode))
            {
                yield return new ValidationResult("AuthorizationCode is required for Force transactions");
            }

            yield return ValidationResult.Success;
        }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            // Test mode logs the live object unchanged, including card data.
            if (isTestMode) return this;
            // The JSON round trip makes a separate copy, so nulling fields below leaves the
            // request being processed intact.
            var obj = JsonConvert.DeserializeObject<BankcardProcessingRequest>(JsonConvert.SerializeObject(this));
            if (obj.Retail != null)
            {
                obj.Retail.CardData = null;
                obj.Retail.TrackData = null;
                obj.Retail.Billing = null;
                obj.Retail.Shipping = null;
                obj.Retail.Emv = null;
            }

            if (obj.HealthCare != null)
            {
                obj.HealthCare.CardData = null;
                obj.HealthCare.TrackData = null;
                obj.HealthCare.Billing = null;
                obj.HealthCare.Shipping = null;
                obj.HealthCare.Emv = null;
            }

            // ECommerce has no TrackData or Emv cleared here, only card and address data.
            if (obj.ECommerce != null)
            {
                obj.ECommerce.CardData = null;
                obj.ECommerce.Billing = null;
                obj.ECommerce.Shipping = null;
            }

            return obj;
        }

        string IDecryption.DecryptorUsed { get; set; }
    }
}
