/*
 * Update request for a virtual check that only voids. The code is checked against VALID_CODES, the
 * request reports Retail as its processing type, and it logs itself as is.
 */
namespace TORDALOR.Gateway.Models.VirtualCheck
{
    using TORDALOR.Gateway.DataAnnotations;
    using System.Linq;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.Models;
    using TORDALOR.Gateway.Models.Attributes;

    public class VirtualCheckUpdateRequest : IProcessingRequest, IValidatableObject, ILoggableRequest
    {
        /// <summary>
        /// Holds only Void. Adding a code here is enough for Validate to accept it, though the
        /// error message names only Void.
        /// </summary>
        private readonly TransactionCode[] VALID_CODES =
        {
            Gateway.TransactionCode.Void
        };

        [Required]
        [ModuleKey(TagName = "T_CODE", Required = false)]
        public TransactionCode? TransactionCode { get; set; }

        [ModuleKey(TagName = "T_DEVICE_ID", Required = false)]
        [SimpleText]
        public string DeviceId { get; set; }

        ProcessingType? IProcessingRequest.ProcessingType => Models.ProcessingType.Retail;

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // .Value throws on a null code, and Success follows on every path, even after the
            // error.
            if (!VALID_CODES.Contains(TransactionCode.Value))
                yield return new ValidationResult("This route can be used only for Void transactions", new[] {"TransactionCode"});
            yield return ValidationResult.Success;
        }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            return this;
        }
    }
}
