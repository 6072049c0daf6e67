/*
 * Event payload holding the int id of a newly created secure object.
 */
namespace ElmeRex.EventBus.Events
{
    public class SecureObjectCreatedEvent
    {
        public SecureObjectCreatedEvent(int secureObjectId)
        {
            SecureObjectId = secureObjectId;
        }

        public int SecureObjectId { get; private set; }
    }
}
