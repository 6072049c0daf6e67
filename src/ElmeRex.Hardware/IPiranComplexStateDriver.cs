/*
 * Collects state reports from a batch of Piran controllers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public interface IPiranComplexStateDriver
    {
        Task<IEnumerable<PiranControllerState>> RequestStates(IEnumerable<string> controllerIps);
    }
}
