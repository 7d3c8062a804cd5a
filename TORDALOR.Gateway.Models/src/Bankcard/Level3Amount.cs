/*
 * Level III amounts: discount, duty and national tax. Each is required and each ModuleKey has a
 * DefaultValue of "0.00".
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.DataAnnotations;

    public class Level3Amount
    {
        [ModuleKey(TagName = "T_DISCOUNT_AMT", DefaultValue = "0.00")]
        [Required]
        public decimal? Discount { get; set; }

        [ModuleKey(TagName = "T_DUTY_AMT", DefaultValue = "0.00")]
        [Required]
        public decimal? Duty { get; set; }

        [ModuleKey(TagName = "T_NATIONAL_TAX", DefaultValue = "0.00")]
        [Required]
        public decimal? NationalTax { get; set; }
    }
}
