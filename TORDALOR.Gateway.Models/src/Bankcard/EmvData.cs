/*
 * EMV chip data: tags, serial number, kernel version, PIN, an optional fallback reason and KSN
 * data. Which fields are required depends on Fallback.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.DataAnnotations;
    using TORDALOR.Gateway.Models.Attributes;

    public class EmvData : IValidatableObject
    {
        [ModuleKey(TagName = "T_EMV_TAGS")]
        [ExtendedText]
        public string Tags { get; set; }

        [ModuleKey(TagName = "T_EMV_SERIALNUMBER")]
        [SimpleText]
        public string SerialNumber { get; set; }

        [ModuleKey(TagName = "T_EMV_KERNELVERSION")]
        [SimpleText]
        public string KernelVersion { get; set; }

        [ModuleKey(TagName = "T_EMV_PIN")]
        [SimpleText]
        public string PIN { get; set; }

        [ModuleKey(TagName = "T_EMV_FALLBACK", Required = false)]
        public FallbackReason? Fallback { get; set; }

        /// <summary>
        /// Limited to 20 characters and marked ModuleIgnore, so it carries no tag of its own.
        /// </summary>
        [StringLength(20)]
        [ModuleIgnore]
        public string KSNData { get; set; }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // Without a fallback reason, Tags, SerialNumber and KernelVersion are all passed to
            // ValidateRequired. With a reason set, only Success is returned, so those fields may
            // be absent.
            if (Fallback == null)
            {
                return this.ValidateRequired(new[] { nameof(Tags), nameof(SerialNumber), nameof(KernelVersion) });
            }
            return new[] {ValidationResult.Success};
        }
    }
}
