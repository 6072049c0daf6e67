/*
 * Holds a connection-loss count for one date. It can be built empty or from a date and a count.
 */
using System;

namespace ElmeRex.Web.API.Models.Output
{
    public class ConnectionLossCountOutputModel
    {
        public ConnectionLossCountOutputModel()
        {
        }

        public ConnectionLossCountOutputModel(DateTime date, int count)
        {
            this.Date = date;
            this.Count = count;
        }

        private DateTime _date;
        public DateTime Date 
        { 
            get
            {
                return _date;
            }
            set
            {
                // SpecifyKind only relabels the value as UTC and does not shift the clock, so a
                // local 10:00 stays 10:00 but is then treated as UTC.
                _date = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
        public int Count { get; set; }
    }
}
