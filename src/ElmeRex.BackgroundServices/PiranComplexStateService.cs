/*
 * Polls every active video complex on each pass and stores one state row per complex, tagged with
 * the pass number. Each pass queries the controllers and pings the cameras, then merges the
 * answers with the previous pass's rows. Fresh controller readings go through hysteresis checks
 * that start from the prior flags, and a silent controller carries the prior values over. Rows for
 * the current pass number are replaced and saved, then a completion event carrying that number is
 * published. Startup deletes all stored rows, so the first pass has no previous rows to build on.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.EventBus.Events;
using ElmeRex.Hardware;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JKang.EventBus;

namespace ElmeRex.BackgroundServices
{
    public class PiranComplexStateService : LoopBackgroundServiceBase
    {
        /// <summary>
        /// Holds the loop period and the temperature limits; TemperatureSensorAccurancy is the
        /// half-width of the band around each limit inside which a flag keeps its previous value.
        /// </summary>
        private readonly PiranComplexStateServiceOptions _opts;
        private readonly IPiranComplexStateDriver _controllerStateCollector;
        private readonly IPingStateDriver _pingStateCollector;
        /// <summary>
        /// Shared by Loop, MapStates and StartInnerAsync; MapStates reads the previous pass's rows
        /// through it.
        /// </summary>
        private readonly ElmeRexContext _context;
        private readonly IEventPublisher _eventBusPublisher;

        public PiranComplexStateService(
            PiranComplexStateServiceOptions opts,
            IPiranComplexStateDriver controllerStateCollector,
            IPingStateDriver pingStateCollector,
            ElmeRexContext context,
            ILogger<PiranComplexStateService> logger,
            IEventPublisher eventBusPublisher)
            : base(logger, opts.PeriodMs)
        {
            _opts = opts;
            _controllerStateCollector = controllerStateCollector;
            _pingStateCollector = pingStateCollector;
            _context = context;
            _eventBusPublisher = eventBusPublisher;
        }

        public override async Task Loop()
        {
            _logger.LogInformation($"Piran complex state service. Loop number {LoopNumber}");
            // The context lives as long as the service, so the rows of a failed pass are still
            // tracked; they are dropped, or every pass that reuses the number would fail again.
            _context.ChangeTracker.Clear();
            // Only complexes that are active and whose secure object is active get a state row;
            // they are read without tracking because only the new state rows are saved.
            var piranComplexes = await _context.PiranVideoComplexes
                .AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .ToListAsync();

            var ips = piranComplexes.Select(item => item.ControllerIp).Distinct();
            // Both requests start before either is awaited, so the controller poll and the camera
            // pings can overlap; duplicate IPs are queried once.
            var stateTask = _controllerStateCollector.RequestStates(ips);
            var cameraIps = piranComplexes.Select(item => item.CameraIp).Distinct();
            var cameraPingTask = _pingStateCollector.RequestStates(cameraIps);
            var controllerStateResponses = await stateTask;
            var cameraPingResponses = await cameraPingTask;
            var states = await MapStates(piranComplexes, controllerStateResponses, cameraPingResponses);
            // Rows already stored under this pass number are deleted before the new ones are
            // added, so a pass number does not end up with two sets.
            _context.RemoveRange(_context.PiranComplexStates.Where(item => item.RequestId == LoopNumber));
            _context.AddRange(states);
            await _context.SaveChangesAsync();
            // Published only after the save succeeds, so a handler reading rows for this number
            // finds them; if the save throws, no event goes out.
            await _eventBusPublisher.PublishEventAsync(new PiranStateRequestCompletedEvent(LoopNumber));
        }

        private async Task<IEnumerable<PiranComplexStateModel>> MapStates(
            IEnumerable<PiranVideoComplexModel> piranComplexes,
            IEnumerable<PiranControllerState> controllerStateResponses,
            IEnumerable<PingState> cameraPingResponses)
        {
            var states = new List<PiranComplexStateModel>();
            // After startup, or after a pass whose save failed, this finds no rows and the
            // defaults below apply.
            var prevStates = await _context.PiranComplexStates
                .Where(item => item.RequestId == LoopNumber - 1)
                .ToArrayAsync();
            foreach (var complex in piranComplexes)
            {
                // Single throws if the ping results hold no entry, or more than one, for this
                // camera IP, which fails the whole pass; a missing controller answer is instead
                // treated as no response.
                var cameraPingResult = cameraPingResponses.Single(item => item.Ip == complex.CameraIp);
                var controllerState = controllerStateResponses.SingleOrDefault(item => item.ControllerIp == complex.ControllerIp);
                var prevState = prevStates.SingleOrDefault(item => item.ComplexId == complex.Id);
                var isPrevStateExists = prevState != null;
                var newState = new PiranComplexStateModel
                {
                    ComplexId = complex.Id,
                    DateTime = DateTime.UtcNow,
                    IsCameraPingSuccess = cameraPingResult.IsSuccess,
                    RequestId = LoopNumber,
                    IsControllerResponded = controllerState != null
                };
                if (newState.IsControllerResponded)
                {
                    newState.IsGlassHeaterSwitchOn = controllerState.IsGlassHeaterSwitchOn;
                    newState.IsHeaterSwitchOn = controllerState.IsHeaterSwitchOn;
                    newState.IsLightSwitchOn = controllerState.IsLightSwitchOn;
                    newState.IsPowerSuplySwitchOn = controllerState.IsPowerSuplySwitchOn;
                    newState.Temperature = controllerState.Temperature;
                    if (isPrevStateExists)
                    {
                        newState.IsTemperatureGreaterNormal = IsTemperatureGreaterNormal(prevState.IsTemperatureGreaterNormal, newState.Temperature);
                        newState.IsTemperatureLessNormal = IsTemperatureLessNormal(prevState.IsTemperatureLessNormal, newState.Temperature);
                        newState.IsHeaterNormal = IsHeaterNormal(prevState.IsHeaterNormal, newState.Temperature);
                    }
                    else
                    {
                        // With no history the temperature flags start off and the heater flag
                        // starts on, so a reading inside a band leaves them at these values.
                        newState.IsTemperatureGreaterNormal = IsTemperatureGreaterNormal(false, newState.Temperature);
                        newState.IsTemperatureLessNormal = IsTemperatureLessNormal(false, newState.Temperature);
                        newState.IsHeaterNormal = IsHeaterNormal(true, newState.Temperature);
                    }
                }
                else
                {
                    if (isPrevStateExists)
                    {
                        // A silent controller keeps every value from the previous pass, so a run
                        // of missed answers repeats the last known reading.
                        newState.IsGlassHeaterSwitchOn = prevState.IsGlassHeaterSwitchOn;
                        newState.IsHeaterSwitchOn = prevState.IsHeaterSwitchOn;
                        newState.IsLightSwitchOn = prevState.IsLightSwitchOn;
                        newState.IsPowerSuplySwitchOn = prevState.IsPowerSuplySwitchOn;
                        newState.Temperature = prevState.Temperature;
                        newState.IsTemperatureGreaterNormal = prevState.IsTemperatureGreaterNormal;
                        newState.IsTemperatureLessNormal = prevState.IsTemperatureLessNormal;
                        newState.IsHeaterNormal = prevState.IsHeaterNormal;
                    }
                    else
                    {
                        // With neither an answer nor history, only these two fields are set; the
                        // switches and temperature are left unset.
                        newState.IsPowerSuplySwitchOn = true;
                        newState.IsHeaterNormal = true;
                    }
                }

                states.Add(newState);
            }

            return states;
        }

        protected override async Task StartInnerAsync()
        {
            // Deletes every stored state row before the loop starts, so the first pass's lookup of
            // LoopNumber - 1 finds nothing.
            _context.RemoveRange(_context.PiranComplexStates);
            await _context.SaveChangesAsync();
            await base.StartInnerAsync();
        }

        /// <summary>
        /// Hysteresis on the lower limit: the flag turns on at MinAllowableTemperature minus the
        /// accuracy or below, and turns off at the limit plus the accuracy or above. With a minimum
        /// of 5 and accuracy 2, it turns on at 3, keeps its value from 4 to 6, and clears at 7.
        /// </summary>
        private bool IsTemperatureLessNormal(bool isPrevTemperatureLessNormal, int nextTemperature)
        {
            var result = isPrevTemperatureLessNormal;
            if (isPrevTemperatureLessNormal == false)
            {
                if (nextTemperature <= _opts.MinAllowableTemperature - _opts.TemperatureSensorAccurancy)
                {
                    result = true;
                }
            }
            else if (nextTemperature >= _opts.MinAllowableTemperature + _opts.TemperatureSensorAccurancy)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The same logic for the upper limit: with a maximum of 40 and accuracy 2, the flag turns
        /// on at 42 or above and clears only at 38 or below.
        /// </summary>
        private bool IsTemperatureGreaterNormal(bool isPrevTemperatureGreaterNormal, int nextTemperature)
        {
            var result = isPrevTemperatureGreaterNormal;
            if (isPrevTemperatureGreaterNormal == false)
            {
                if (nextTemperature >= _opts.MaxAllowableTemperature + _opts.TemperatureSensorAccurancy)
                {
                    result = true;
                }
            }
            else if (nextTemperature <= _opts.MaxAllowableTemperature - _opts.TemperatureSensorAccurancy)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Uses the same band around HeaterSwitchOnTemperature, but here the flag is on above the
        /// limit: with a limit of 10 and accuracy 1, a true flag turns false at 9 or below and
        /// returns to true at 11 or above.
        /// </summary>
        private bool IsHeaterNormal(bool isPrevStateHeaterNormal, int nextTemperature)
        {
            var result = isPrevStateHeaterNormal;
            if (isPrevStateHeaterNormal == false)
            {
                if (nextTemperature >= _opts.HeaterSwitchOnTemperature + _opts.TemperatureSensorAccurancy)
                {
                    result = true;
                }
            }
            else if (nextTemperature <= _opts.HeaterSwitchOnTemperature - _opts.TemperatureSensorAccurancy)
            {
                result = false;
            }

            return result;
        }
    }
}
