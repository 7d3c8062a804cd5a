namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.DataAnnotations;

    ///<inheritdoc/>
    public class DecryptionRequest : IDecryptionRequest
    {
        ///<inheritdoc/>
        public string RawData { get; set; }

        ///<inheritdoc/>
        public EmvData EmvData { get; set; }

        ///<inheritdoc/>
        public TrackData TrackData { get; set; }

        ///<inheritdoc/>
        public BankcardData CardData { get; set; }

        ///<inheritdoc/>
        public EntryMode? EntryMode { get; set; }

        ///<inheritdoc/>
        public string DeviceType { get; set; }
    }
}
