/*
 * Billing address for a check payment. It replaces the string Name with a structured CustomerName
 * and adds required-field checks on top of AddressInfo.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TORDALOR.Gateway.Models.VirtualCheck
{
    public class VirtualCheckAddress : AddressInfo, IValidatableObject
    {
        /// <summary>
        /// This member hides the inherited string Name, so code typed as AddressInfo still sees the
        /// base string property.
        /// </summary>
        [Required]
        public CustomerName Name { get; set; }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // IsNullOrEmpty also rejects empty strings, which Required on the base class would not
            // cover. Country is not checked.
            if (string.IsNullOrEmpty(Address))
                yield return new ValidationResult($"Address is required", new[] { nameof(Address) });

            if (string.IsNullOrEmpty(City))
                yield return new ValidationResult($"City is required", new[] { nameof(City) });

            if (string.IsNullOrEmpty(State))
                yield return new ValidationResult($"State is required", new[] { nameof(State) });

            if (string.IsNullOrEmpty(PostalCode))
                yield return new ValidationResult($"PostalCode is required", new[] { nameof(PostalCode) });
        }
    }
}
