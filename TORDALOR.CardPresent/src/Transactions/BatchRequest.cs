/*
 * Optional batch totals: a count and a net amount, both nullable.
 */
namespace TORDALOR.CardPresent.Transactions
{
    public class BatchRequest
    {
        public int? Count { get; set; }

        public decimal? Net { get; set; }
    }
}
