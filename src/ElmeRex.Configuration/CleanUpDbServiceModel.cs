/*
 * Holds one database clean-up flag, which is false unless assigned.
 */
namespace ElmeRex.Configuration
{
    public class CleanUpDbServiceModel
    {
        public bool DeleteOldLogs { get; set; }
    }
}
