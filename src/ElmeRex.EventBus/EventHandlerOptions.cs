/*
 * Holds the two integer settings read by the merge and cleanup state handlers.
 */
namespace ElmeRex.EventBus
{
	public class EventHandlerOptions
	{
		public int MergeStateCount { get; set; }
		public int SaveLastStatesCount { get; set; }
	}
}
