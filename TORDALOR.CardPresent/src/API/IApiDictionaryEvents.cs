using System.Runtime.InteropServices;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// Defines the connection point for the ApiDictionary, which raises no events
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("5E0C2A43-7F1B-4C51-9D0A-3B6E2F41C8D7")]
    public interface IApiDictionaryEvents
    {
    }
}
