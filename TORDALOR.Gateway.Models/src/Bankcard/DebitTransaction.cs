/*
 * Debit card data: a required PIN and an optional cashback amount whose ModuleKey has a
 * DefaultValue of "0.00".
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.DataAnnotations;
    using TORDALOR.Gateway.Models.Attributes;

    public class DebitTransaction
    {
        [ModuleKey(TagName = "T_CASH_BACK_AMT", DefaultValue = "0.00", Required = false)]
        public decimal? Cashback { get; set; }

        [SimpleText]
        [Required]
        [ModuleKey(TagName = "T_PIN")]
        public string PIN { get; set; }
    }
}
