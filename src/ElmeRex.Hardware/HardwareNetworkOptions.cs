/*
 * One timeout value used by every driver here; milliseconds for sockets and waits.
 */
namespace ElmeRex.Hardware
{
    public class HardwareNetworkOptions
    {
        public int ResponseTimeout { get; set; }
    }
}
