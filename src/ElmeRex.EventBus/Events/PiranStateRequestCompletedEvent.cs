/*
 * Event payload holding the long id of a completed Piran state request.
 */
namespace ElmeRex.EventBus.Events
{
    public class PiranStateRequestCompletedEvent
    {
        public PiranStateRequestCompletedEvent(long requestId)
        {
            RequestId = requestId;
        }

        public long RequestId { get; private set; }
    }
}
