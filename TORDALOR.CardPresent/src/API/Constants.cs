/*
 * Holds one internal registry key path under HKEY_LOCAL_MACHINE.
 */
namespace TORDALOR.CardPresent.API
{
    class Constants
    {
        internal const string RegistryPath = @"HKEY_LOCAL_MACHINE\Software\Contoso Merchant Software\TORDALOR.CardPresent.API";
    }
}
