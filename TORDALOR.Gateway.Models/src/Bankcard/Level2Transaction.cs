/*
 * Level II data: a required customer number. Setting Level2 makes Tax required in the
 * ECommerceProcessingData and HealthCareProcessingData rules.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.DataAnnotations;
    using TORDALOR.Gateway.Models.Attributes;

    public class Level2Transaction
    {
        [ModuleKey(TagName = "T_CUSTOMER_NUMBER")]
        [SimpleText]
        [Required]
        public string CustomerNumber { get; set; }
    }
}
