/*
 * Event payload with a restored secure object's int id, which has a public setter here.
 */
namespace ElmeRex.EventBus.Events
{
    public class SecureObjectRestoredEvent
    {
        public SecureObjectRestoredEvent(int secureObjectId)
        {
            SecureObjectId = secureObjectId;
        }

        public int SecureObjectId { get; set; }
    }
}
