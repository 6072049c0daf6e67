/*
 * Records the state of BSP camera complexes once per loop pass. Each pass loads the active
 * complexes whose secure object is also active and asks the driver for camera states once per
 * distinct camera IP. It builds one state row per complex, replaces any rows already stored under
 * the current loop number, saves, and publishes a completion event carrying that number. At
 * startup every stored state row is deleted, because LoopNumber starts again from zero and would
 * otherwise match rows left by an earlier run.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ElmeRex.EventBus;
using ElmeRex.Context.Models;
using ElmeRex.Context;
using ElmeRex.Hardware;
using ElmeRex.EventBus.Events;
using System.Collections.Generic;
using System;
using JKang.EventBus;

namespace ElmeRex.BackgroundServices
{
    public class BspComplexStateService : LoopBackgroundServiceBase
    {
        private readonly ElmeRexContext _context;
        private readonly IBspComplexStateDriver _bspStateCollector;
        private readonly IEventPublisher _eventBusPublisher;

        public BspComplexStateService(
            BspComplexStateServiceOptions opts,
            ElmeRexContext context,
            IBspComplexStateDriver bspStateCollector,
            IEventPublisher eventBusPublisher,
            ILogger<BspComplexStateService> logger
        ) : base(logger, opts.PeriodMs)
        {
            _context = context;
            _bspStateCollector = bspStateCollector;
            _eventBusPublisher = eventBusPublisher;
        }

        public override async Task Loop()
        {
            _logger.LogInformation($"Bsp complex state service. Loop number {LoopNumber}");
            // The context lives as long as the service, so the rows of a failed pass are still
            // tracked; they are dropped, or every pass that reuses the number would fail again.
            _context.ChangeTracker.Clear();

            // Read without tracking, so these complexes never join the pending changes that
            // SaveChangesAsync writes.
            var bspComplexes = await _context.BspVideoComplexes
                .AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .ToListAsync();

            // Several complexes may share one camera IP, and each IP is requested only once.
            var bspIps = bspComplexes.Select(item => item.CameraIp)
                .Distinct();

            var cameraResponses = await _bspStateCollector.RequestStates(bspIps);

            var bspComplexStates = await MapStates(bspComplexes, cameraResponses);
            
            // A pass that fails after saving, for example in the publish below, makes the base
            // class decrement LoopNumber, so the next pass reuses the number; its old rows are
            // replaced here rather than duplicated.
            _context.RemoveRange(_context.BspComplexStates.Where(item => item.RequestId == LoopNumber));
            _context.AddRange(bspComplexStates);
            await _context.SaveChangesAsync();
            await _eventBusPublisher.PublishEventAsync(new BspStateRequestCompletedEvent(LoopNumber));
        }

        protected override async Task StartInnerAsync()
        {
            // Runs before the loop starts, so the first pass (number 1) finds no rows for number 0
            // and has no previous state.
            _context.RemoveRange(_context.BspComplexStates);
            await _context.SaveChangesAsync();
            await base.StartInnerAsync();
        }

        private async Task<IEnumerable<BspComplexStateModel>> MapStates(
            IEnumerable<BspVideoComplexModel> bspComplexes,
            IEnumerable<BspCameraState> cameraStateResponses
        )
        {
            var states = new List<BspComplexStateModel>();
            // The previous pass's rows: on pass 5 these are the rows with RequestId 4.
            var lastLoopStates = await _context.BspComplexStates
                .AsNoTracking()
                .Where(item => item.RequestId == LoopNumber - 1)
                .ToListAsync();
            foreach(var complex in bspComplexes)
            {
                // A null result means the camera did not answer; two states with the same IP make
                // SingleOrDefault throw and fail the pass.
                var cameraState = cameraStateResponses
                    .SingleOrDefault(item => item.Ip == complex.CameraIp);

                var lastState = lastLoopStates
                    .SingleOrDefault(item => item.ComplexId == complex.Id);

                var state = new BspComplexStateModel
                {
                    ComplexId = complex.Id,
                    DateTime = DateTime.UtcNow,
                    RequestId = LoopNumber,
                    IsCameraPingSuccess = cameraState != null
                };

                if (state.IsCameraPingSuccess)
                {
                    state.CameraMode = (BSPCameraMode)cameraState.CameraMode;
                }
                else if(lastState != null)
                {
                    state.CameraMode = lastState.CameraMode;
                }

                states.Add(state);
            }

            return states;
        }
    }
}
