/*
 * Event payload holding the int id of a deleted secure object.
 */
namespace ElmeRex.EventBus.Events
{
    public class SecureObjectDeletedEvent
    {
        public SecureObjectDeletedEvent(int id)
        {
            SecureObjectId = id;
        }

        public int SecureObjectId { get; private set; }
    }
}
