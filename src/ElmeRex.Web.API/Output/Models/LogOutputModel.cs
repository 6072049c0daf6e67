/*
 * One log entry as returned by the API, naming its secure object and video complex.
 * LogMappingProfile fills Date from the log's DateTime and Message from the nested message text.
 */
using ElmeRex.Context.Models;
using System;

namespace ElmeRex.Web.API.Output.Models
{
    public class LogOutputModel
    {
        public SecureObjectOutputModel SecureObject { get; set; }
        public VideoComplexOutputModel VideoComplex { get; set; }
        
        private DateTime _date;
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                // Marks the value as UTC without converting the time.
                _date = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
        public string Message { get; set; }
    }
}
