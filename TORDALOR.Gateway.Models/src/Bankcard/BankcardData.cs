/*
 * Holds card number, expiration and CVV, plus descriptive card details marked ModuleIgnore, and
 * adds a digits-only check on Expiration to the attribute validation.
 */
using TORDALOR.Gateway.DataAnnotations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace TORDALOR.Gateway.Models.Bankcard
{
    public class BankcardData : IValidatableObject
    {
        [Required]
        [ModuleKey("C_CARDNUMBER")]
        [RegularExpression("^[\\w\\-\\s\\/\\+\\=]{1,}$")]
        public string Number { get; set; }

        [Required]
        [ModuleKey("C_EXP")]
        [StringLength(4, MinimumLength = 4)]
        public string Expiration { get; set; }

        [ModuleKey("C_CVV")]
        [MaxLength(4)]
        public string CVV { get; set; }

        [ModuleIgnore]
        public string PriorReference { get; set; }

        [ModuleIgnore] 
        public string MaskedNumber { get; set; }

        [ModuleIgnore]
        public string CardHolderName { get; set; }

        [ModuleIgnore]
        public string Brand { get; set; }

        [ModuleIgnore]
        public string IssuerCountry { get; set; }

        [ModuleIgnore]
        public string TransactionCurrency { get; set; }

        [ModuleIgnore]
        public string Language { get; set; }

        /// <summary>
        /// Splits on '|' and takes part 0 as Number and part 1 as Expiration, so "ABC|0125" gives
        /// Number "ABC" and Expiration "0125"; an input with no '|' throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static BankcardData FromVaultString(string s)
        {
            return new BankcardData { Expiration = s.Split('|')[1], Number = s.Split('|')[0] };
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Null is skipped here because [Required] reports it, and length is left to
            // StringLength(4, 4); this check only rejects non-digit characters such as "12/5".
            if (Expiration != null && !Expiration.All(char.IsDigit))
            {
                yield return new ValidationResult("Expiration must be a number", new[] { nameof(Expiration) });
            }
            yield return ValidationResult.Success;
        }
    }
}
