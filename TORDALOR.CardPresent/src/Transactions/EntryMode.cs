using System.Diagnostics.CodeAnalysis;

namespace TORDALOR.CardPresent.Transactions
{
    /// <summary>
    /// Defines the different entry modes for card processing.
    /// </summary>
    /// <remarks>
    /// Control Values
    /// 
    /// 1. CHP - EMV Contact chip
    /// 2. CLS - EMV Contactless with magstripe or chip available at device
    /// 3. FBS - Magstripe fallback
    /// 4. SWP - Magnetic Stripe Swiped 
    /// 5. MAN - Manual
    /// </remarks>
    public enum EntryMode
    {
        /// <summary>
        /// EMV Contact chip.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        CHP,

        /// <summary>
        /// EMV Contactless with magstripe or chip available at device.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        CLS,

        /// <summary>
        /// Magstripe fallback
        /// </summary>
        // ReSharper disable once InconsistentNaming
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        FBS,

        /// <summary>
        /// Magnetic Stripe Swiped.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        SWP,

        /// <summary>
        /// Manual entry.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        MAN
    }
}
