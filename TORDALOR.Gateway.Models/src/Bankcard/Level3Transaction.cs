/*
 * Level III data extends Level II with a required destination country code, Level3Amount amounts
 * and VAT. Setting it makes BankcardProcessingData require a shipping postal code, and the
 * subclasses require tax.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.DataAnnotations;
    using TORDALOR.Gateway.Models.Attributes;

    public class Level3Transaction : Level2Transaction
    {

        [ModuleKey(TagName = "C_DEST_COUNTRY_CODE")]
        [Required]
        [SimpleText]
        public string DestinationCountryCode { get; set; }

        [Required]
        public Level3Amount Amounts { get; set; }

        [Required]
        public VAT VAT { get; set; }
    }
}
