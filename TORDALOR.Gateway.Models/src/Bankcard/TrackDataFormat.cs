namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Whether track data arrives as clear text or in Magtek-encrypted form.
    /// </summary>
    public enum TrackDataFormat
    {
        ClearText,
        MagtekEncrypted
    }
}
