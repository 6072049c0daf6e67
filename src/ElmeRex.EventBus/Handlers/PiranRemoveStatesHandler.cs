/*
 * On each completed Piran request, deletes stored Piran state rows outside the retention window of
 * recent request ids, then commits.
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
	public class PiranRemoveStatesHandler
		
		: IEventHandler<PiranStateRequestCompletedEvent>
	{
		private readonly ElmeRexContext _context;
		private readonly EventHandlerOptions _opts;

		public PiranRemoveStatesHandler(ElmeRexContext context, EventHandlerOptions opts)
		{
			_context = context;
			_opts = opts;
		}

		public async Task HandleEventAsync(PiranStateRequestCompletedEvent @event)
		{
			// Example: RequestId 50 with SaveLastStatesCount 20 removes every Piran state with
			// RequestId 30 or lower, keeping requests 31 through 50.
			var removeUntilRequestId = @event.RequestId - _opts.SaveLastStatesCount;

			_context.RemoveRange(_context.PiranComplexStates.Where(item => item.RequestId <= removeUntilRequestId));
			await _context.SaveChangesAsync();
		}
	}
}
