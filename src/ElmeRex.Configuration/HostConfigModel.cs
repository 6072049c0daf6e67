/*
 * Holds the port number as a plain int; no range check happens here.
 */
namespace ElmeRex.Configuration
{
    public class HostConfigModel
    {
        public int Port { get; set; }
    }
}
