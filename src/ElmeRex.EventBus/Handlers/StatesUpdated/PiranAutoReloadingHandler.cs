/*
 * Restarts the cameras of video complexes whose camera ping has kept failing for a configured
 * number of minutes. Each states update first refreshes a static contender list, adding newly
 * failing complexes and dropping recovered ones, then acts on contenders past the timeout. For
 * those that allow automatic reloading, each distinct controller IP is reloaded once and an
 * auto-reloading log row is saved per complex. The list is shared by all handler instances under
 * one lock, while database and driver calls run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotNet.Helpers;
using JKang.EventBus;
using Microsoft.EntityFrameworkCore;
using ElmeRex.Configuration;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.EventBus.Events;
using ElmeRex.Hardware;
using ElmeRex.States;

namespace ElmeRex.EventBus.Handlers.StatesUpdated
{
    public class PiranAutoReloadingHandler : IEventHandler<PiranStatesUpdatedEvent>
    {
        private readonly ElmeRexContext _context;
        private readonly IPiranStateStore _stateStore;
        private readonly IPiranComplexDriver _complexDriver;
        private readonly bool _isFeatureAvailable;
        private readonly int _restartTimeoutMinutes;
        /// <summary>
        /// Static so that a complex's first failure time survives across events and handler
        /// instances.
        /// </summary>
        private static readonly ICollection<RestartContender> _restartContenders = new List<RestartContender>();
        private static readonly object _contendersLock = new object();

        public PiranAutoReloadingHandler(
            ElmeRexContext context,
            IPiranStateStore stateStore,
            IPiranComplexDriver complexDriver,
            AppConfigHelper appConfigHelper
            )
        {
            _context = context;
            _stateStore = stateStore;
            _complexDriver = complexDriver;
            var settings = appConfigHelper.GetConfig();
            _isFeatureAvailable = settings.ComplexAutoReloading.ReloadComplexAutomatically;
            _restartTimeoutMinutes = settings.ComplexAutoReloading.ReloadTimeoutMinutes;
        }

        public async Task HandleEventAsync(PiranStatesUpdatedEvent @event)
        {
            if (!_isFeatureAvailable)
            {
                return;
            }
            var badPings = _stateStore.GetStates().CurrentStates.Where(item => !item.IsCameraPingSuccess);

            UpdateRestartContenders(badPings);

            await HandleContenders();
        }

        private void UpdateRestartContenders(IEnumerable<PiranComplexStateModel> badPings)
        {
            var now = DateTime.UtcNow;
            lock (_contendersLock)
            {
                // A complex already listed keeps its original FirstBadPing, so the timer runs from
                // its first failure, not its latest.
                _restartContenders.AddRange(badPings.Where(item => !_restartContenders.Any(c => c.ComplexId == item.ComplexId)).Select(item => new RestartContender { ComplexId = item.ComplexId, FirstBadPing = now }));
                // A complex whose ping succeeds again is dropped, so its timer restarts on any
                // later failure.
                var toRemove = _restartContenders.Where(item => !badPings.Any(p => p.ComplexId == item.ComplexId));
                _restartContenders.RemoveRange(toRemove);
            }
        }

        private async Task HandleContenders()
        {
            var now = DateTime.UtcNow;
            IEnumerable<RestartContender> toUpdateStatuses;
            lock (_contendersLock)
            {
                // With a 5-minute timeout, a contender first seen at 10:00 qualifies at 10:05,
                // when elapsed minutes reach 5. ToList copies the matches so they stay usable
                // after the lock is released.
                toUpdateStatuses = _restartContenders.Where(item => (now - item.FirstBadPing).TotalMinutes >= _restartTimeoutMinutes).ToList();
            }
            var complexIds = toUpdateStatuses.Select(item => item.ComplexId).ToList();
            // Complexes with ReloadAutomatically false are filtered out here, yet they are still
            // removed from the contenders below.
            var controllerIpsByComplexId = await _context.PiranVideoComplexes.AsNoTracking()
                                                                             .Where(item => complexIds.Any(id => id == item.Id))
                                                                             .Where(item => item.ReloadAutomatically)
                                                                             .Select(item => new { Id = item.Id, ControllerIp = item.ControllerIp }).ToListAsync();
            // Complexes that share a controller get one reload call but still one log row each.
            var controllerIps = controllerIpsByComplexId.Select(item => item.ControllerIp).Distinct().ToList();
            foreach (var ip in controllerIps)
            {
                await _complexDriver.ReloadCameraAsync(ip);
            }
            var restartLogs = controllerIpsByComplexId.Select(item => new VideoComplexLogModel { VideoComplexId = item.Id, DateTime = DateTime.UtcNow, MessageId = (int)VideoComplexLogType.AutoReloading });
            await _context.AddRangeAsync(restartLogs);
            await _context.SaveChangesAsync();
            lock (_contendersLock)
            {
                // This is reached only if the reloads and the save succeed; an exception leaves
                // the contenders in place for the next event.
                _restartContenders.RemoveRange(toUpdateStatuses);
            }
        }

        class RestartContender
        {
            public int ComplexId { get; set; }

            public DateTime FirstBadPing { get; set; }
        }
    }
}
