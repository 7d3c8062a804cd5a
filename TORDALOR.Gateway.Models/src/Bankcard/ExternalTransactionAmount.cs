/*
 * Amounts for an external transaction: a required total with optional tax and cashback.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.ComponentModel.DataAnnotations;

    public class ExternalTransactionAmount
    {
        [Required]
        public decimal? Total { get; set; }

        public decimal? Tax { get; set; }

        public decimal? Cashback { get; set; }
    }
}
