/*
 * Optional count and net total for a batch; either may be left null.
 */
namespace TORDALOR.CardPresent.Transactions
{
    public class BatchRequest
    {
        public int? Count { get; set; }
        public decimal? Net { get; set; }
    }
}
