/*
 * Settlement figures for one card type: batch count, net amount formatted to two decimals, and a
 * terminal number of at most four characters. Validation requires Count and Net to appear
 * together.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;

namespace TORDALOR.Gateway.Models.Settlement
{
    public class SettlementProcessingData : IValidatableObject
    {
        [ModuleKey("B_COUNT")]
        public int? Count { get; set; }

        [ModuleKey("B_NET", "0.00")]
        public decimal? Net { get; set; }

        [ModuleKey("B_TERMINAL_NUMBER")]
        [MaxLength(4)]
        public string TerminalNumber { get; set; }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // Either both or neither may be set. Count 3 with no Net yields an error naming Net,
            // and the reverse case yields an error naming Count.
            if (Count.HasValue && !Net.HasValue)
                yield return new ValidationResult("Net is required if Count is present",
                    new[] { nameof(Net) });

            if (Net.HasValue && !Count.HasValue)
                yield return new ValidationResult("Count is required if Net is present",
                    new[] { nameof(Count) });
        }
    }
}
