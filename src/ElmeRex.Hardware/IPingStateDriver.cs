/*
 * Pings each address and reports reachability per address.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public interface IPingStateDriver
    {
        Task<IEnumerable<PingState>> RequestStates(IEnumerable<string> ips);
    }
}
