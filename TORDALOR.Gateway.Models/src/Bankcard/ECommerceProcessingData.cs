/*
 * Processing data for card requests that carry no track data. It adds an authorization code,
 * writes extra tag text through ICustomMapper.Map and adds its own validation rules. Map appends a
 * recurring flag and blank placeholders for missing billing fields. OnValidate requires a total,
 * and tax when Level II or III data is present.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using TORDALOR.Gateway.DataAnnotations;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Text;
    using TORDALOR.Gateway.Models.Attributes;

    public class ECommerceProcessingData : BankcardProcessingData, ICardInfo, ICustomMapper
    {
        [ModuleKey(TagName = "T_AUTH")]
        [SimpleText]
        public string AuthorizationCode { get; set; }

        void ICustomMapper.Map(StringBuilder stringBuilder)
        {
            // Convert.ToInt32 turns the bool into 1 or 0, so a set RecurringSchedule writes
            // "&T_RECURRING=1" and a null one writes "&T_RECURRING=0". IsRecurring plays no part
            // here.
            stringBuilder.AppendFormat("&T_RECURRING={0}", System.Convert.ToInt32(RecurringSchedule != null));
            // With no Billing object, all five billing tags are written with a single space as
            // value; otherwise only those whose property is null. For example, Billing with only
            // Name and City set writes C_ADDRESS, C_STATE and C_ZIP.
            if (Billing == null)
                stringBuilder.Append("&C_NAME= &C_ADDRESS= &C_CITY= &C_STATE= &C_ZIP= ");
            else
            {
                if (Billing.Name == null) stringBuilder.Append("&C_NAME= ");
                if (Billing.Address == null) stringBuilder.Append("&C_ADDRESS= ");
                if (Billing.City == null) stringBuilder.Append("&C_CITY= ");
                if (Billing.State == null) stringBuilder.Append("&C_STATE= ");
                if (Billing.PostalCode == null) stringBuilder.Append("&C_ZIP= ");
            }
        }
        protected internal override IEnumerable<ValidationResult> OnValidate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new List<ValidationResult>();
            result.AddRange(Amounts.ValidateRequired(nameof(Amounts.Total)));

            // Either Level II or Level III data makes Tax required; Level III also needs a
            // shipping postal code from the base Validate.
            if (Level2 != null || Level3 != null)
            {
                if (Amounts == null || !Amounts.Tax.HasValue)
                {
                    result.Add(new ValidationResult($"Tax is required for Level II and Level III Transactions",
                        new[] {nameof(Amounts.Tax)}));
                }
            }

            if (result.Count == 0)
                result.Add(ValidationResult.Success);

            return result;
        }
        /// <summary>
        /// Always reads as null, and assignments are ignored.
        /// </summary>
        bool? ICardInfo.CardPresent
        {
            get
            {
                return null;
            }
            set { }
        }

        TrackData ICardInfo.TrackData
        {
            get
            {
                return null;
            }
            // Only null may be assigned; any track data throws NotSupportedException, and the
            // getter always returns null.
            set
            {
                if (value != null)
                {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
}
