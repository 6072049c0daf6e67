/*
 * Counts overheating, undercooling and power-loss problems for one date. The Date setter marks the
 * value as UTC without converting it.
 */
using System;

namespace ElmeRex.Web.API.Models.Output
{
    public class ProblemCountOutputModel
    {
        private DateTime _date;
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                _date = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
        public int OverheatingCount { get; set; }
        public int UndercoolingCount { get; set; }
        public int PowerLossCount { get; set; }
    }
}
