/*
 * Declares an empty public class with no members or behaviour.
 */
namespace ElmeRex.EventBus
{
	public class EventBusAssemblyMarker
	{
	}
}
