/*
 * Pairs an on/off flag with an integer timeout; nothing here checks the timeout's range.
 */
namespace ElmeRex.Configuration
{
    public class ComplexAutoReloadingModel
    {
        public bool ReloadComplexAutomatically { get; set; }

        public int ReloadTimeoutMinutes { get; set; }
    }
}
