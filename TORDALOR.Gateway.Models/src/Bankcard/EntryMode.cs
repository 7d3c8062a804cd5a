namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// How card data was captured: chip insert, magnetic swipe or keyed entry.
    /// </summary>
    public enum EntryMode
    {
        Insert,
        Swipe,
        ManualEntry
    }
}
