/*
 * Event payload holding the int id of an updated video complex.
 */
namespace ElmeRex.EventBus.Events
{
    public class VideoComplexUpdatedEvent
    {
        public VideoComplexUpdatedEvent(int complexId)
        {
            ComplexId = complexId;
        }

        public int ComplexId { get; private set; }
    }
}
