/*
 * Recurring-payment schedule. Its properties are tagged with T_RECURRING_ keys, and amount,
 * frequency, interval and start date are marked Required. Through ICustomMapper it also appends an
 * indefinite flag computed from TotalCount, the one field not sent from a property.
 */
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace TORDALOR.Gateway.Models.Recurrence
{
    public class RecurrenceSchedule : ICustomMapper
    {
        /// <summary>
        /// The format gives two decimals, for example 12.5 becomes 12.50. The ignoreIfZero flag is
        /// set for a zero amount.
        /// </summary>
        [ModuleKey("T_RECURRING_AMOUNT", "0.00", ignoreIfZero: true)]
        [Required]
        public decimal? Amount { get; set; }

        [ModuleKey("T_RECURRING_TYPE")]
        [Required]
        public RecurringFrequency? Frequency { get; set; }

        [ModuleKey("T_RECURRING_INTERVAL")]
        [Required]
        public int? Interval { get; set; }

        [ModuleKey("T_RECURRING_NON_BUSINESS_DAYS")]
        public NonBusinessDaysHandling NonBusinessDaysHandling { get; set; }

        [ModuleKey("T_RECURRING_START_DATE", "MM/dd/yyyy")]
        [Required]
        public DateTime? StartDate { get; set; }

        [ModuleKey("T_RECURRING_TIMES_TO_PROCESS")]
        public int? TotalCount { get; set; }

        [ModuleKey("T_RECURRING_GROUP")]
        [SimpleText]
        public String GroupId { get; set; }

        void ICustomMapper.Map(StringBuilder stringBuilder)
        {
            // Writes 1 when TotalCount is null, meaning no end count, and 0 when a count is given.
            // For example, TotalCount 6 appends &T_RECURRING_INDEFINITE=0.
            stringBuilder.AppendFormat("&T_RECURRING_INDEFINITE={0}", Convert.ToInt32(!TotalCount.HasValue));
        }
    }
}
