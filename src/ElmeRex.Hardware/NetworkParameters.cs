/*
 * Controller network settings as text: address, subnet mask and gateway.
 */
namespace ElmeRex.Hardware
{
    public class NetworkParameters
    {
        public string Ip { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
    }
}
