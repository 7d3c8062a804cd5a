/*
 * Shared base for card requests: a required transaction code and a terminal number that MaxLength
 * limits to four characters.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using TORDALOR.Gateway.DataAnnotations;
    using System.ComponentModel.DataAnnotations;

    public class BankcardRequestBase
    {
        [Required]
        [ModuleKey(TagName = "T_CODE", DefaultValue = "00")]
        public TransactionCode? TransactionCode { get; set; }

        [ModuleKey(TagName = "T_TERMINAL_NUMBER")]
        [MaxLength(4)]
        public string TerminalNumber { get; set; }
    }
}
