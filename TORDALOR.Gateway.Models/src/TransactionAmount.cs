/*
 * Transaction money amounts, each formatted to two decimals under a T_ key.
 */
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;

namespace TORDALOR.Gateway.Models
{
    public class TransactionAmount
    {
        /// <summary>
        /// The range rejects zero and negative totals. A null total is not checked by Range.
        /// </summary>
        [ModuleKey("T_AMT", "0.00")]
        [Range(0.01d, double.MaxValue, ErrorMessage = "Invalid Total Amount")]
        public decimal? Total { get; set; }

        [ModuleKey("T_TAX", "0.00")]
        public decimal? Tax { get; set; }

        [ModuleKey("T_SHIPPING", "0.00")]
        public decimal? Shipping { get; set; }
    }
}
