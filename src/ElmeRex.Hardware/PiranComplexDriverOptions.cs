/*
 * Controller command port to send to, and local port replies arrive on.
 */
namespace ElmeRex.Hardware
{
    public class PiranComplexDriverOptions
    {
        public int RemotePort { get; set; }
        public int LocalPort { get; set; }
    }
}
