/*
 * Processing data for health-care card requests. It builds on RetailProcessingData with
 * health-care amounts and an optional IIAS verification type. OnValidate requires a total, and tax
 * for Level II/III. The card must come one way only: CardData with no track data, or track data
 * with neither CardData nor Billing.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using TORDALOR.Gateway.DataAnnotations;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class HealthCareProcessingData : RetailProcessingData, ICardInfo
    {
        /// <summary>
        /// Declared here with HealthCareTransactionAmount, so Amounts inside this class, including
        /// in OnValidate, refers to this property.
        /// </summary>
        [Required]
        public HealthCareTransactionAmount Amounts { get; set; }

        [ModuleKey(TagName = "T_IIAS_VERIFICATION", Required = false)]
        public IIASVerificationType? IIASVerification { get; set; }


        private DebitTransaction Debit { get; set; }

        protected internal override IEnumerable<ValidationResult> OnValidate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new List<ValidationResult>();
            result.AddRange(Amounts.ValidateRequired(nameof(Amounts.Total)));

            if (Level2 != null || Level3 != null)
            {
                if (Amounts == null || !Amounts.Tax.HasValue)
                {
                    result.Add(new ValidationResult($"Tax is required for Level II and Level III Transactions",
                        new[] {nameof(Amounts.Tax)}));
                }
            }

            // With TrackData null, CardData goes to ValidateRequired under the name "CardData".
            // With TrackData set, CardData and Billing both filled yields two errors, one naming
            // each.
            if (this.TrackData == null)
            {
                result.AddRange(this.CardData.ValidateRequired(nameof(this.CardData)));
            }
            else
            {
                if (CardData != null)
                {
                    result.Add(new ValidationResult($"CardData is not valid if track data was captured.", new[] { nameof(CardData) }));
                }
                if (Billing != null)
                {
                    result.Add(new ValidationResult($"Billing is not valid if track data was captured.", new[] { nameof(Billing) }));
                }
            }

            // Success is added only when no rule failed, the same way the base Validate handles
            // it.
            if (result.Count == 0)
                result.Add(ValidationResult.Success);

            return result;
        }
    }
}
