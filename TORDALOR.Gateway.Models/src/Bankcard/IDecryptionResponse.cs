
/*
 * Result of decrypting card input. It returns the decrypted EMV, track or card data together with
 * the decryptor and device used and the entry mode. It also reports chip, fallback and prompt
 * details, offline decline, EMV errors, and an optional numeric error code with description.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public interface IDecryptionResponse
    {
        EmvData EmvData { get; set; }

        TrackData TrackData { get; set; }

        BankcardData CardData { get; set; }

        string DecryptorUsed { get; set; }

        EntryMode? EntryMode { get; set; }

        int? ErrorCode { get; set; }

        string ErrorDescription { get; set; }

        EMVError EmvError { get; set; }

        OfflineDecline OfflineDecline { get; set; }

        bool HasChip { get; set; }

        string FallBackReason { get; set; }

        string FrontEndPrompt { get; set; }

        string DeviceType { get; set; }
    }
}
