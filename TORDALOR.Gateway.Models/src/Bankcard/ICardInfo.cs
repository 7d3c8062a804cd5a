namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Card input sources a processing block can carry: track data, keyed card data and
    /// card-present flag.
    /// </summary>
    public interface ICardInfo
    {
        TrackData TrackData { get; set; }

        bool? CardPresent { get; set; }

        BankcardData CardData { get; set; }
    }
}
