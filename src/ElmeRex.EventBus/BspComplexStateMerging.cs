/*
 * Collapses several BSP state samples of one complex into one. The samples are ordered by
 * DateTime. Camera ping counts as successful if any sample succeeded, and mode, request and time
 * come from the latest sample.
 */
using System.Collections.Generic;
using System.Linq;
using ElmeRex.Context.Models;

namespace ElmeRex.EventBus
{
	internal class BspComplexStateMerging
	{
		public BspComplexStateModel MergeStates(
			IEnumerable<BspComplexStateModel> states)
		{
			var orderedStates = states
				.OrderBy(item => item.DateTime);

			// An empty sequence makes Last throw. Groups from GroupBy in the update handler are
			// never empty.
			var last = orderedStates.Last();

			return new BspComplexStateModel {
				ComplexId = orderedStates.First().ComplexId,
				Complex = orderedStates.First().Complex,
				IsCameraPingSuccess = orderedStates.Any(item => item.IsCameraPingSuccess),

				CameraMode = last.CameraMode,
				RequestId = last.RequestId,
				DateTime = last.DateTime
			};
		}
	}
}
