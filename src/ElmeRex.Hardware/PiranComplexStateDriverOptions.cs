/*
 * Port controllers receive requests on, and local port for batch replies.
 */
namespace ElmeRex.Hardware
{
    public class PiranComplexStateDriverOptions
    {
        public int RemotePort { get; set; }
        public int LocalPort { get; set; }
    }
}
