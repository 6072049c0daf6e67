/*
 * Root settings object grouping four sections; no defaults are set, so any unassigned section
 * stays null.
 */
namespace ElmeRex.Configuration
{
    public class AppConfigModel
    {
        public SecurityConfigModel Security { get; set; }
        public HardwareModel Hardware { get; set; }
        public CleanUpDbServiceModel CleanUpDbService { get; set; }
        public ComplexAutoReloadingModel ComplexAutoReloading { get; set; }
    }
}
