/*
 * Carries the identifier of a created recurring schedule.
 */
using System;

namespace TORDALOR.Gateway.Models
{
    public class RecurringResponse
    {
        public String RecurringScheduleId { get; set; }

    }
}
