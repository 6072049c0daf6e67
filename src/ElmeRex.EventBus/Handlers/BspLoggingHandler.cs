/*
 * On each BSP states-updated event, compares each complex's current merged state in the store with
 * its previous one. It stages a log row whenever camera ping flips between failure and success.
 * WriteLog only adds rows to the context, and the single SaveChangesAsync at the end commits them
 * all at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JKang.EventBus;
using Microsoft.EntityFrameworkCore;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.EventBus.Events;
using ElmeRex.States;

namespace ElmeRex.EventBus.Handlers
{
	public class BspLoggingHandler
		: IEventHandler<BspStatesUpdatedEvent>
	{
		private readonly ElmeRexContext _context;
		private readonly IBspStateStore _bspStateStore;

		public BspLoggingHandler(ElmeRexContext context, IBspStateStore bspStateStore)
		{
			_context = context;
			_bspStateStore = bspStateStore;
		}

		public async Task HandleEventAsync(BspStatesUpdatedEvent @event)
		{
			var stateStoreItem = _bspStateStore.GetStates();

			var currentStates = stateStoreItem.CurrentStates;
			var prevStates = stateStoreItem.PreviousStates;

			foreach (var current in currentStates) {
				// A complex with no previous entry is skipped, so its first state logs nothing.
				// Two previous entries with the same ComplexId make SingleOrDefault throw.
				var prev = prevStates
					.SingleOrDefault(item => item.ComplexId == current.ComplexId);

				if (prev != null) {
					WriteCameraStateLogs(prev, current);
				}
			}

			await _context.SaveChangesAsync();
		}
		
		private void WriteCameraStateLogs(
			BspComplexStateModel prev,
			BspComplexStateModel current)
		{
			int complexId = prev.ComplexId;

			if (!prev.IsCameraPingSuccess &&
				current.IsCameraPingSuccess) {
				WriteLog(VideoComplexLogType.CameraConnectionOn, complexId);
			}

			if (prev.IsCameraPingSuccess &&
				!current.IsCameraPingSuccess) {
				WriteLog(VideoComplexLogType.CameraConnectionOff, complexId);
			}
		}

		/// <summary>
		/// The timestamp is the handling time in UTC, not the DateTime of the merged sample.
		/// </summary>
		private void WriteLog(VideoComplexLogType type, int complexId)
		{
			var log = new VideoComplexLogModel {
				DateTime = DateTime.UtcNow,
				MessageId = (int)type,
				VideoComplexId = complexId,
			};

			_context.Add(log);
		}
	}
}
