/*
 * Event payload holding the int id of a newly created video complex.
 */
namespace ElmeRex.EventBus.Events
{
    public class VideoComplexCreatedEvent
    {
        public VideoComplexCreatedEvent(int complexId)
        {
            ComplexId = complexId;
        }

        public int ComplexId { get; private set; }
    }
}
