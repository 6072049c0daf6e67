/*
 * Returns the same five server settings that ServerConfigUpdateViewModel accepts, without its
 * validation.
 */
namespace ElmeRex.Web.API.Models.Output
{
    public class ServerConfigOutputModel
    {
        public int Port { get; set; }
        public int ComplexResponseTimeout { get; set; }
        public bool RemoveOldLogs { get; set; }
        public bool ComplexAutoReloading { get; set; }
        public int ComplexAutoReloadingTimeoutMinutes { get; set; }
    }
}
