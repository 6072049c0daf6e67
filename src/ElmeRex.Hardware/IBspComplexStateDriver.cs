/*
 * Fetches camera mode states for a set of camera addresses at once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public interface IBspComplexStateDriver
    {
        Task<IEnumerable<BspCameraState>> RequestStates(IEnumerable<string> cameraIps);
    }
}
