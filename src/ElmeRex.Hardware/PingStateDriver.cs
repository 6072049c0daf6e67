/*
 * Pings addresses one at a time and returns a result per address in input order, failures
 * included.
 */
using DotNet.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElmeRex.Hardware
{
    public class PingState
    {
        public string Ip { get; set; }
        public bool IsSuccess { get; set; }
    }

    public class PingStateDriver : IPingStateDriver
    {
        readonly int _responseTimeout;
        
        public PingStateDriver(HardwareNetworkOptions opts)
        {
            _responseTimeout = opts.ResponseTimeout;
        }

        public async Task<IEnumerable<PingState>> RequestStates(IEnumerable<string> ips)
        {
            // A new IcmpEcho per call, reused for every address in that call.
            var icmpEcho = new IcmpEcho();
            var pingResults = new List<PingState>();

            foreach (var ip in ips)
            {
                // Each ping is awaited before the next, so total time grows with the number of
                // unreachable addresses.
                var isSuccess = await icmpEcho.SendAsync(ip, _responseTimeout);
                pingResults.Add(new PingState
                {
                    Ip = ip,
                    IsSuccess = isSuccess
                });
            }

            return pingResults;
        }
    }

    
}
