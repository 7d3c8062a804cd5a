/*
 * Request model for completing or cancelling an earlier card transaction. It carries a transaction
 * code, optional retail amounts, and EMV tags or an EMV rejection code. Validate checks the code
 * against VALID_CODES and, for Capture, requires a total. The request reports Retail as its
 * processing type and logs itself as is.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.Models;
    using TORDALOR.Gateway.DataAnnotations;
    using TORDALOR.Gateway.Models.Attributes;

    public class BankcardUpdateRequest : IProcessingRequest, IValidatableObject, ILoggableRequest
    {
        /// <summary>
        /// These are the only codes Validate accepts; any other code, such as CreditByReference, is
        /// rejected.
        /// </summary>
        private readonly TransactionCode[] VALID_CODES =
        {
            Gateway.TransactionCode.Capture,
            Gateway.TransactionCode.Void
        };

        [Required]
        [ModuleKey(TagName = "T_CODE", Required = false)]
        public TransactionCode? TransactionCode { get; set; }

        public RetailTransactionAmount Amounts { get; set; }

        [ModuleKey(TagName = "T_EMV_TAGS", Required = false)]
        [ExtendedText]
        public string EmvTags { get; set; }

        [ModuleKey(TagName = "T_EMV_REJECTION_CODE", Required = false)]
        public EmvRejectionCode? EmvRejectionCode { get; set; }


        ProcessingType? IProcessingRequest.ProcessingType => Models.ProcessingType.Retail;

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // Void passes with no further check. Capture with null Amounts or no Total yields an
            // error naming "Amount". A code outside the list yields the code error and skips the
            // amount check. .Value throws if the code is null.
            if (!VALID_CODES.Contains(TransactionCode.Value))
                yield return new ValidationResult("This route can be used only for Capture or Void transactions", new[] {"TransactionCode"});
            else if (TransactionCode == Gateway.TransactionCode.Capture)
            {
                if (Amounts == null || !Amounts.Total.HasValue)
                {
                    yield return new ValidationResult($"A total amount must be provided for Capture requests",
                        new[] {"Amount" });
                }
            }
            // Reached on every path, so Success also follows any error.
            yield return ValidationResult.Success;
        }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            return this;
        }
    }
}
