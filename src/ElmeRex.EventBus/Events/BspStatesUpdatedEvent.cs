/*
 * Carries no data, so the event's arrival is the whole message.
 */
namespace ElmeRex.EventBus.Events
{
    public class BspStatesUpdatedEvent
    {
    }
}
