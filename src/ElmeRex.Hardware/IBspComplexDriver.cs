/*
 * Asynchronous BSP camera commands; each task yields true when the reply counted as success.
 */
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public interface IBspComplexDriver
    {
        Task<bool> ActivateScreenWiperAsync(string ip);
        Task<bool> ReloadCameraAsync(string ip);
        Task<bool> SetCameraModeAsync(string ip, int mode);
        Task<bool> SwitchLightAsync(string ip, bool light);
    }
}
