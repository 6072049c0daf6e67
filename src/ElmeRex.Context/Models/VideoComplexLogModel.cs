/*
 * Log entries for video complexes, each linking a stored message row and a complex with a
 * timestamp.
 */
using System;

namespace ElmeRex.Context.Models
{
    public class VideoComplexLogMessageModel: IdentityBaseModel
    {
        public string Message { get; set; }
    }

    public class VideoComplexLogModel: IdentityBaseModel
    {
        /// <summary>
        /// The message id doubles as the log type; for example, MessageId 3 reads as
        /// (VideoComplexLogType)3.
        /// </summary>
        public VideoComplexLogType LogType => (VideoComplexLogType)MessageId;
        public int MessageId { get; set; }
        public VideoComplexLogMessageModel Message { get; set; }
        public DateTime DateTime { get; set; }
        public int VideoComplexId { get; set; }
        public VideoComplexModel VideoComplex { get; set; }
    }
}
