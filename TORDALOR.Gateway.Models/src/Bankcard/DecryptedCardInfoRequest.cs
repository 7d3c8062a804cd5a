/*
 * Input for decrypting card information: transaction code, source identifier, tag string and track
 * data.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{

    public class DecryptedCardInfoRequest
    {
        public TransactionCode TransactionCode { get; set; }
        public int SourceId { get; set; }
        public string Tags { get; set; }

        public TrackData TrackData { get; set; }
    }
}
