/*
 * Nests a network section, holding one integer timeout, under a hardware section.
 */
namespace ElmeRex.Configuration
{
    public class HardwareModel
    {
        public NetworkModel Network { get; set; }
    }

    public class NetworkModel
    {
        public int ResponseTimeout { get; set; }
    }
}
