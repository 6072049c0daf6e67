/*
 * Shapes a log analytics report. Failure count and non-operating time each carry a total, a
 * per-day average, and per-day-per-camera average, maximum and minimum. Alongside these sits the
 * share of each failure cause. All values are doubles, so averages and percentages keep their
 * fractions.
 */
namespace ElmeRex.Web.API.Output.Models
{
    public class LogAnalyticFailureCausesPercentageOutputModel
    {
        public double Overheating { get; set; }
        public double Undercooling { get; set; }
        public double PowerSupplyLost { get; set; }
        public double NetworkProblem { get; set; }
        public double CameraLagging { get; set; }
    }

    public class LogAnalyticParameterOutputModel
    {
        public double Total { get; set; }
        public double AvgPerDay { get; set; }
        public double AvgPerDayPerCamera { get; set; }
        public double MaxPerDayPerCamera { get; set; }
        public double MinPerDayPerCamera { get; set; }
    }

    public class LogAnalyticReportOutputModel
    {
        public LogAnalyticParameterOutputModel FailureCount { get; set; }
        public LogAnalyticParameterOutputModel NonOperatingTime { get; set; }
        public LogAnalyticFailureCausesPercentageOutputModel FailureCausesPercentage { get; set; }
    }
}
