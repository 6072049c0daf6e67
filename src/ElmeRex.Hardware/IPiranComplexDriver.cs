/*
 * UDP commands to Piran controllers: echo, camera restart, and reading or writing network
 * settings.
 */
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public interface IPiranComplexDriver
    {
        Task<bool> EchoAsync(string ip);
        Task<bool> ReloadCameraAsync(string ip);
        Task<bool> SetControllerConfigAsync(string ip, string newIp, string subnetMask, string gateway);
        Task<NetworkParameters> GetControllerConfigAsync(string ip);
    }
}
