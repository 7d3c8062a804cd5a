/*
 * Driver's license number and issuing state code. Both are required and marked SimpleText.
 */
using TORDALOR.Gateway.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;

namespace TORDALOR.Gateway.Models.VirtualCheck
{
    public class DriversLicense
    {
        [Required]
        [ModuleKey("C_DL_NUMBER")]
        [SimpleText]
        public string Number { get; set; }

        [Required]
        [ModuleKey("C_DL_STATE_CODE")]
        [SimpleText]
        public string StateCode { get; set; }
    }
}
