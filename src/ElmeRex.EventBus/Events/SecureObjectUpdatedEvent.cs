/*
 * Event payload holding the int id of an updated secure object.
 */
namespace ElmeRex.EventBus.Events
{
    public class SecureObjectUpdatedEvent
    {
        public SecureObjectUpdatedEvent(int secureObjectId)
        {
            SecureObjectId = secureObjectId;
        }

        public int SecureObjectId { get; private set; }
    }
}
