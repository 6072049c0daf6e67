/*
 * Carries no data, so PiranAutoReloadingHandler reads current states from the state store itself.
 */
namespace ElmeRex.EventBus.Events
{
    public class PiranStatesUpdatedEvent
    {
    }
}
