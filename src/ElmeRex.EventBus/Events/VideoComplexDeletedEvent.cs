/*
 * Event payload holding the int id of a deleted video complex.
 */
namespace ElmeRex.EventBus.Events
{
    public class VideoComplexDeletedEvent
    {
        public VideoComplexDeletedEvent(int complexId)
        {
            ComplexId = complexId;
        }

        public int ComplexId { get; private set; }
    }
}
