/*
 * On each Piran states-updated event, compares each complex's current merged state with its
 * previous one in the store. It stages a log row for every change in camera ping, controller
 * response, power supply, heater and temperature flags. Rows are only added to the context until
 * the single SaveChangesAsync at the end, so an exception before it writes none of them.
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
	public class PiranLoggingHandler
		: IEventHandler<PiranStatesUpdatedEvent>
	{
		private readonly ElmeRexContext _context;
		private readonly IPiranStateStore _piranStateStore;

		public PiranLoggingHandler(ElmeRexContext context, IPiranStateStore piranStateStore)
		{
			_context = context;
			_piranStateStore = piranStateStore;
		}

		public async Task HandleEventAsync(PiranStatesUpdatedEvent @event)
		{
			var stateStoreItem = _piranStateStore.GetStates();
			
			var currentStates = stateStoreItem.CurrentStates;
			var prevStates = stateStoreItem.PreviousStates;

			foreach (var current in currentStates) {
				// Complexes without a previous state are skipped. Duplicate ComplexId values in
				// the previous states make SingleOrDefault throw.
				var prev = prevStates
					.SingleOrDefault(item => item.ComplexId == current.ComplexId);

				if (prev != null) {
					WriteCameraStateLogs(prev, current);
					WriteControllerStateLogs(prev, current);
				}
			}

			await _context.SaveChangesAsync();
		}

		private void WriteCameraStateLogs(
			PiranComplexStateModel prev,
			PiranComplexStateModel current)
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

		private void WriteControllerStateLogs(
			PiranComplexStateModel prev,
			PiranComplexStateModel current)
		{
			int complexId = prev.ComplexId;

			if (!prev.IsControllerResponded &&
				current.IsControllerResponded) {
				WriteLog(VideoComplexLogType.ControllerConnectionOn, complexId);
			} else if (prev.IsControllerResponded &&
					!current.IsControllerResponded) {
					WriteLog(VideoComplexLogType.ControllerConnectionOff, complexId);
			}

			// When the controller does not respond, the remaining flags are not compared. Example:
			// if the controller drops and the power flag flips in the same update, only
			// ControllerConnectionOff is logged.
			if (!current.IsControllerResponded) {
				return;
			}

			if (!prev.IsPowerSuplySwitchOn &&
				current.IsPowerSuplySwitchOn) {
				WriteLog(VideoComplexLogType.PowerSupplyOn, complexId);
			} else if (prev.IsPowerSuplySwitchOn &&
					!current.IsPowerSuplySwitchOn) {
					WriteLog(VideoComplexLogType.PowerSupplyOff, complexId);
			}
			
			if (!prev.IsHeaterNormal &&
				current.IsHeaterNormal) {
				WriteLog(VideoComplexLogType.HeaterIsNormal, complexId);
			} else if (prev.IsHeaterNormal &&
					!current.IsHeaterNormal) {
					WriteLog(VideoComplexLogType.HeaterIsNotNormal, complexId);
			}
			
			// Above-normal and below-normal are tracked separately, so one update can log two
			// rows. Example: moving from above normal straight to below normal logs both
			// TemperatureDroppedToNormal and TemperatureDroppedBelowNormal.
			if (prev.IsTemperatureGreaterNormal &&
				!current.IsTemperatureGreaterNormal) {
				WriteLog(VideoComplexLogType.TemperatureDroppedToNormal, complexId);
			} else if (!prev.IsTemperatureGreaterNormal &&
					current.IsTemperatureGreaterNormal) {
					WriteLog(VideoComplexLogType.TemperatureRoseAboveNormal, complexId);
			}
			
			if (prev.IsTemperatureLessNormal &&
				!current.IsTemperatureLessNormal) {
				WriteLog(VideoComplexLogType.TemperatureRoseToNormal, complexId);
			} else if (!prev.IsTemperatureLessNormal &&
					current.IsTemperatureLessNormal) {
					WriteLog(VideoComplexLogType.TemperatureDroppedBelowNormal, complexId);
			}
		}
		
		/// <summary>
		/// The timestamp is the handling time in UTC, not the time of the sample.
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
