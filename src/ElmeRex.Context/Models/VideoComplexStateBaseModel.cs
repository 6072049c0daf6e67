/*
 * Request id and timestamp shared by the complex state snapshots.
 */
using System;

namespace ElmeRex.Context.Models
{
    public class VideoComplexStateBaseModel
    {
        public long RequestId { get; set; }
        public DateTime DateTime { get; set; }
    }
}
