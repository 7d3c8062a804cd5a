/*
 * Extends TransactionAmount with five optional health-care subtotals: health care, prescription,
 * clinic, dental and vision. Each has its own ModuleKey tag and a DefaultValue of "0.00".
 * HealthCareProcessingData's OnValidate checks only the inherited Total and Tax.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using TORDALOR.Gateway.DataAnnotations;

    public class HealthCareTransactionAmount : TransactionAmount
    {
        [ModuleKey(TagName = "T_HEALTHCARE_AMT", DefaultValue = "0.00", Required = false)]
        public decimal? HealthCare { get; set; }

        [ModuleKey(TagName = "T_PRESCRIPTION_AMT", DefaultValue = "0.00", Required = false)]
        public decimal? Prescription { get; set; }

        [ModuleKey(TagName = "T_CLINIC_AMT", DefaultValue = "0.00", Required = false)]
        public decimal? Clinic { get; set; }

        [ModuleKey(TagName = "T_DENTAL_AMT", DefaultValue = "0.00", Required = false)]
        public decimal? Dental { get; set; }

        [ModuleKey(TagName = "T_VISION_AMT", DefaultValue = "0.00", Required = false)]
        public decimal? Vision { get; set; }
    }
}
