/*
 * VAT details for a bankcard transaction. IdNumber and Amount are required, and Amount accepts 0
 * because Required only rejects null. Amount and Rate carry a "0.00" argument on their module
 * keys.
 */
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;

namespace TORDALOR.Gateway.Models.Bankcard
{
    public class VAT
    {
        [SimpleText]
        [Required]
        [ModuleKey("C_VAT_NUMBER")]
        public string IdNumber { get; set; }

        [SimpleText]
        [ModuleKey("T_VAT_INVOICE")]
        public string InvoiceNumber { get; set; }

        [Required]
        [ModuleKey("T_VAT_TAX_AMT", "0.00")]
        public decimal? Amount { get; set; }

        [ModuleKey("T_VAT_TAX_RATE", "0.00")]
        public decimal? Rate { get; set; }
    }
}
