/*
 * Event payload holding the long id of a completed Bsp state request.
 */
namespace ElmeRex.EventBus.Events
{
    public class BspStateRequestCompletedEvent
    {
        public BspStateRequestCompletedEvent(long requestId)
        {
            RequestId = requestId;
        }

        public long RequestId { get; private set; }
    }
}
