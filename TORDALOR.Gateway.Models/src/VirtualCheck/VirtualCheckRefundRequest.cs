/*
 * Refund request for a virtual check that refers to an earlier transaction: amount, device ID and
 * transaction code. It reports ACH as its processing type, accepts only CreditByReference and logs
 * itself as is.
 */
namespace TORDALOR.Gateway.Models.VirtualCheck
{
    using TORDALOR.Gateway.DataAnnotations;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.Models;
    using TORDALOR.Gateway.Models.Attributes;

    public class VirtualCheckRefundRequest : IProcessingRequest, IValidatableObject, ILoggableRequest
    {
        ProcessingType? IProcessingRequest.ProcessingType => Models.ProcessingType.ACH;

        /// <summary>
        /// It has no Range attribute, so Required is the only attribute constraint on the amount.
        /// </summary>
        [Required]
        [ModuleKey(TagName = "T_AMT", DefaultValue = "0.00")]
        public decimal? Amount { get; set; }

        [ModuleKey(TagName = "T_DEVICE_ID", Required = false)]
        [SimpleText]
        public string DeviceId { get; set; }

        [Required]
        [ModuleKey(TagName = "T_CODE", DefaultValue = "00")]
        public TransactionCode? TransactionCode { get; set; }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // .Value throws when TransactionCode is null. Success is yielded on every path, so a
            // wrong code gives the error followed by Success.
            if (TransactionCode.Value != Gateway.TransactionCode.CreditByReference)
                yield return new ValidationResult("This route can be used only for CreditByReference", new[] {"TransactionCode"});
            yield return ValidationResult.Success;
        }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            return this;
        }
    }
}
