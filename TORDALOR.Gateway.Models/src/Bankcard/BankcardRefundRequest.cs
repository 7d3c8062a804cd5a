/*
 * Request model for a card refund that refers to an earlier transaction rather than carrying card
 * data. It inherits the transaction code and terminal number from BankcardRequestBase. It accepts
 * only CreditByReference, reports Retail as its processing type and logs itself as is.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using TORDALOR.Gateway.DataAnnotations;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.Models.Attributes;

    public class BankcardRefundRequest : BankcardRequestBase, IProcessingRequest, IValidatableObject, ILoggableRequest
    {
        [ModuleKey(TagName = "T_UTI", Required = false)]
        [SimpleText]
        public string TransactionId { get; set; }

        [ModuleKey(TagName = "T_DEVICE_ID", Required = false)]
        [SimpleText]
        public string DeviceId { get; set; }

        [Required]
        [ModuleKey(TagName = "T_AMT", DefaultValue = "0.00")]
        [Range(0, double.MaxValue, ErrorMessage = "Invalid Amount")]
        public decimal? Amount { get; set; }
        ProcessingType? IProcessingRequest.ProcessingType => Models.ProcessingType.Retail;

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // .Value throws when TransactionCode is null, so this relies on the code being set.
            // Success is yielded on every path, so a wrong code yields the error followed by
            // Success.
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
