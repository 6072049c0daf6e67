/*
 * On every MergeStateCount-th completed Piran request, reads that window of stored states and
 * merges them per complex. It pushes the result into the Piran state store, then publishes
 * PiranStatesUpdatedEvent for the logging and broadcast handlers, which read the store.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JKang.EventBus;
using Microsoft.EntityFrameworkCore;
using ElmeRex.Context;
using ElmeRex.EventBus.Events;
using ElmeRex.States;

namespace ElmeRex.EventBus.Handlers
{
	public class PiranUpdateActualStateHandler
		: IEventHandler<PiranStateRequestCompletedEvent>
	{
		private readonly ElmeRexContext _context;
		private readonly IPiranStateStore _piranStateStore;
		private readonly IEventPublisher _eventBus;
		private readonly EventHandlerOptions _opts;
		private readonly PiranComplexStateMerging _stateMerger;

		public PiranUpdateActualStateHandler(
			ElmeRexContext context,
			IPiranStateStore piranStateStore,
			IEventPublisher eventBus,
			EventHandlerOptions opts)
		{
			_context = context;
			_piranStateStore = piranStateStore;
			_eventBus = eventBus;
			_opts = opts;
			_stateMerger = new PiranComplexStateMerging();
		}

		public async Task HandleEventAsync(PiranStateRequestCompletedEvent @event)
		{
			var requestId = @event.RequestId;

			// A count of zero disables merging and prevents a modulo by zero. With a count of 3,
			// only requests 3, 6, 9 and so on continue.
			if (_opts.MergeStateCount == 0 || requestId % _opts.MergeStateCount != 0) {
				return;
			}

			// Example: request 9 with a count of 3 loads requests 7, 8 and 9, because the lower
			// bound is exclusive.
			var minRequestId = requestId - _opts.MergeStateCount;

			var states = await _context.PiranComplexStates
				.AsNoTracking()
				.Where(item => item.RequestId > minRequestId && item.RequestId <= requestId)
				.ToListAsync();

			states = states
				.GroupBy(item => item.ComplexId)
				.Select(complexStates => _stateMerger.MergeStates(complexStates))
				.ToList();

			// The push must come before the publish, or the handlers would compare stale states.
			_piranStateStore.PushStates(states);

			await _eventBus.PublishEventAsync(new PiranStatesUpdatedEvent());
		}
	}
}
