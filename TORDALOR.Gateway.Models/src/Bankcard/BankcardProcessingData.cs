/*
 * Base model for card processing requests. It holds the amounts, order number, card data,
 * customer, billing and shipping addresses, Level II/III data and recurrence settings, and
 * validates them in two stages. Validate applies the rule shared by every subclass, then appends
 * whatever the subclass's OnValidate override returns, so subclasses add rules without overriding
 * Validate.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using TORDALOR.Gateway.DataAnnotations;
    using TORDALOR.Gateway.Models.Recurrence;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.Models.Attributes;
    using ICustomMapper = TORDALOR.Gateway.DataAnnotations.ICustomMapper;

    public abstract class BankcardProcessingData : IValidatableObject
    {
        [Required]
        public TransactionAmount Amounts { get; set; }

        [ModuleKey(TagName = "T_ORDERNUM", Required = false)]
        [StringLength(50)]
        [ExtendedText]
        public string OrderNumber { get; set; }

        public BankcardData CardData { get; set; }

        [ModuleKey(TagName = "T_PARTIAL_AUTH", Required = false)]
        public bool? AllowPartialAuthorization { get; set; }

        public Customer Customer { get; set; }

        /// <summary>
        /// Billing and Shipping share the AddressInfo type; only the "C_" versus "C_SHIP_" prefix
        /// keeps their tags apart.
        /// </summary>
        [ModuleKeyPrepend(ModuleName = "C_")]
        public AddressInfo Billing { get; set; }

        [ModuleKeyPrepend(ModuleName = "C_SHIP_")]
        public AddressInfo Shipping { get; set; }

        public Level2Transaction Level2 { get; set; }

        public Level3Transaction Level3 { get; set; }

        [ModuleKey(TagName = "T_RECURRING_PAYMENT", Required = false)]
        public bool? IsRecurring { get; set; }
        public RecurrenceSchedule RecurringSchedule { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new List<ValidationResult>();

            // Level III data needs a shipping postal code. If Level3 is set and Shipping is null,
            // or Shipping has no PostalCode, one error naming "PostalCode" is added.
            if (Level3 != null)
            {
                if (Shipping == null || Shipping.PostalCode == null)
                {
                    result.Add(new ValidationResult($"Shipping Postal Code is required for Level III Transactions",
                        new[] {"PostalCode" }));
                }
            }

            result.AddRange(OnValidate(validationContext));

            // Success is added only if the list is still empty after both stages, that is, when
            // the Level III check and OnValidate returned nothing.
            if (result.Count == 0)
                result.Add(ValidationResult.Success);

            return result;
        }

        /// <summary>
        /// The default returns an empty list, so a subclass that doesn't override it leaves the
        /// Level III check as the only rule.
        /// </summary>
        protected internal virtual IEnumerable<ValidationResult> OnValidate(ValidationContext validationContext) => new List<ValidationResult>();
    }
}
