/*
 * Settings classes, one for each background service; each PeriodMs is passed to the loop base
 * class as the minimum milliseconds between the starts of passes.
 */
using ElmeRex.Context.Models;

namespace ElmeRex.BackgroundServices
{
    public class BspComplexStateServiceOptions
    {

        public int PeriodMs { get; set; }
    }

    public class CleanUpDbServiceOptions
    {

        public int PeriodMs { get; set; }

        /// <summary>
        /// When true, the cleanup also deletes video complex logs older than three months.
        /// </summary>
        public bool DeleteOldLogs { get; set; }
    }

    public class PiranComplexControllerParamsServiceOptions
    {
        public int PeriodMs { get; set; }
    }

    public class PiranComplexStateServiceOptions
    {
        public int PeriodMs { get; set; }

        public int MinAllowableTemperature { get; set; }

        public int MaxAllowableTemperature { get; set; }

        public int HeaterSwitchOnTemperature { get; set; }

        public int TemperatureSensorAccurancy { get; set; }
    }
}
