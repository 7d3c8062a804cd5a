/*
 * Result of a decryption: EMV, track and card data, the decryptor used, the entry mode, and an
 * optional error code with description, most of them documented through IDecryptionResponse. The
 * properties after ErrorDescription add EMV error details, offline decline data, a chip flag, a
 * fallback reason, a front-end prompt and the device type.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System.ComponentModel.DataAnnotations;
    using TORDALOR.Gateway.DataAnnotations;

    ///<inheritdoc/>
    public class DecryptionResponse : IDecryptionResponse
    {
        ///<inheritdoc/>
        public EmvData EmvData { get; set; }

        ///<inheritdoc/>
        public TrackData TrackData { get; set; }

        ///<inheritdoc cref="BankcardData"/>
        public BankcardData CardData { get; set; }

        ///<inheritdoc/>
        public string DecryptorUsed { get; set; }

        ///<inheritdoc/>
        public EntryMode? EntryMode { get; set; }

        ///<inheritdoc/>
        public int? ErrorCode { get; set; }

        ///<inheritdoc/>
        public string ErrorDescription { get; set; }
        public EMVError EmvError { get; set; }
        public OfflineDecline OfflineDecline { get; set; }
        public bool HasChip { get; set; }
        public string FallBackReason { get; set; }

        public string FrontEndPrompt { get; set; }

        public string DeviceType { get; set; }
    }
}
