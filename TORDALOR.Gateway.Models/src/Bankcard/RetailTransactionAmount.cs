/*
 * Extends TransactionAmount with an optional tip, tagged T_TIP with a DefaultValue of "0.00".
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using TORDALOR.Gateway.DataAnnotations;

    public class RetailTransactionAmount : TransactionAmount
    {
        [ModuleKey(TagName = "T_TIP", DefaultValue = "0.00", Required = false)]
        public decimal? Tip { get; set; }
    }
}
