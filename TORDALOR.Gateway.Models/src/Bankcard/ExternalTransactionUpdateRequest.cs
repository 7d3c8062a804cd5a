/*
 * Update request for an external transaction: a Capture or Void code, optional amounts and a
 * terminal reference. Validate applies the same rules as the card update request, but the class
 * carries no ModuleKey tags and does not implement IProcessingRequest.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel.DataAnnotations;

    public class ExternalTransactionUpdateRequest : IValidatableObject, ILoggableRequest
    {
        private readonly TransactionCode[] VALID_CODES =
        {
            Gateway.TransactionCode.Capture,
            Gateway.TransactionCode.Void
        };

        [Required]
        public TransactionCode? TransactionCode { get; set; }

        public ExternalTransactionAmount Amounts { get; set; }

        public string TerminalReference { get; set; }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // Void passes. Capture without Amounts or a Total yields an error naming "Amount".
            // Other codes yield the code error. .Value throws on a null code, and Success is
            // yielded on every path, even after an error.
            if (!VALID_CODES.Contains(TransactionCode.Value))
                yield return new ValidationResult("This route can be used only for Capture or Void transactions", new[] {"TransactionCode"});
            else if (TransactionCode == Gateway.TransactionCode.Capture)
            {
                if (Amounts == null || !Amounts.Total.HasValue)
                {
                    yield return new ValidationResult($"A total amount must be provided for Capture requests",
                        new[] { "Amount" });
                }
            }
            yield return ValidationResult.Success;
        }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            return this;
        }
    }
}
