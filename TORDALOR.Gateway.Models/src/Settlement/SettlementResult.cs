/*
 * Settlement outcome: it extends ProcessingResult with the batch number, item count, volume and a
 * timestamp.
 */
using System;

namespace TORDALOR.Gateway.Models.Settlement
{
    public class SettlementResult : ProcessingResult
    {
        public String BatchNumber { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// Returns Volume, so both names always read the same amount.
        /// </summary>
        [Obsolete]
        public decimal BatchNet => Volume;

        public decimal Volume { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
