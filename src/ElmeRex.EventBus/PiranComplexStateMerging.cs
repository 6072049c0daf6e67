/*
 * Combines the Piran state samples of one complex into a single record, ordered by DateTime.
 * Controller response and camera ping are true if any sample had them. Switch, temperature and
 * health values, plus RequestId and DateTime, come from the latest sample.
 */
using System.Collections.Generic;
using System.Linq;
using ElmeRex.Context.Models;

namespace ElmeRex.EventBus
{
	internal class PiranComplexStateMerging
	{
		public PiranComplexStateModel MergeStates(
			IEnumerable<PiranComplexStateModel> states)
		{
			var orderedStates = states
				.OrderBy(item => item.DateTime);

			// An empty sequence makes Last throw. The groups the update handler passes in always
			// hold at least one sample.
			var last = orderedStates.Last();

			return new PiranComplexStateModel {
				ComplexId = orderedStates.First().ComplexId,
				Complex = orderedStates.First().Complex,
				IsControllerResponded = orderedStates.Any(item => item.IsControllerResponded),
				IsCameraPingSuccess = orderedStates.Any(item => item.IsCameraPingSuccess),
				IsHeaterSwitchOn = last.IsHeaterSwitchOn,
				IsGlassHeaterSwitchOn = last.IsGlassHeaterSwitchOn,
				IsLightSwitchOn = last.IsLightSwitchOn,
				IsPowerSuplySwitchOn = last.IsPowerSuplySwitchOn,
				Temperature = last.Temperature,
				RequestId = last.RequestId,
				DateTime = last.DateTime,
				IsHeaterNormal = last.IsHeaterNormal,
				IsTemperatureGreaterNormal = last.IsTemperatureGreaterNormal,
				IsTemperatureLessNormal = last.IsTemperatureLessNormal,
			};
		}
	}
}
