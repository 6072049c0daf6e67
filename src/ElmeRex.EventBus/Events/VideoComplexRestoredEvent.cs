/*
 * Event payload with a restored video complex's int id, which has a public setter.
 */
namespace ElmeRex.EventBus.Events
{
    public class VideoComplexRestoredEvent
    {
        public VideoComplexRestoredEvent(int id)
        {
            ComplexId = id;
        }

        public int ComplexId { get; set; }
    }
}
