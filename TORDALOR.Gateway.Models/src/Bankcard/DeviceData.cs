/*
 * Holds two private strings, a kernel version and a device number, and exposes no members.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public class DeviceData
    {
        private string kernelVersion = "312E31302E303337";
        private string deviceNumber = "";
    }
}
