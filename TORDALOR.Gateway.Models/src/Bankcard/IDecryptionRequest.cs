namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Read-only view of EMV, track and keyed card data submitted for decryption.
    /// </summary>
    public interface IDecryptionRequest
    {
        EmvData EmvData { get; }
        TrackData TrackData { get; }
        BankcardData CardData { get; }
    }
}
