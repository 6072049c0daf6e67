/*
 * Tests the state rules without any network. TestDevices supplies controller readings, pings that
 * always succeed and an event bus that only records. The Piran tests each build their own migrated
 * SQLite database. PiranStateRuleTests drives PiranComplexStateService one loop at a time, then
 * runs the merge and removal handlers on saved states. SettingsRuleTests runs data-annotation
 * validation on the input models and reads an older config file through AppConfigHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElmeRex.BackgroundServices;
using ElmeRex.Configuration;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.EventBus;
using ElmeRex.EventBus.Events;
using ElmeRex.EventBus.Handlers;
using ElmeRex.Hardware;
using ElmeRex.States;
using ElmeRex.Web.API.Models.Input;
using JKang.EventBus;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ElmeRex.Tests
{
    /// <summary>
    /// Readings and a bus that the tests set, in place of the controllers, the ping and the bus.
    /// </summary>
    internal class TestDevices : IPiranComplexStateDriver, IPingStateDriver, IEventPublisher
    {
        /// <summary>
        /// A null reading makes the controller seem silent, because RequestStates then returns no
        /// state.
        /// </summary>
        public PiranControllerState Reading { get; set; }

        public List<object> Published { get; } = new List<object>();

        public Task<IEnumerable<PiranControllerState>> RequestStates(IEnumerable<string> controllerIps) =>
            Task.FromResult(Reading == null ? Enumerable.Empty<PiranControllerState>() : new[] { Reading });

        /// <summary>
        /// Every requested address pings successfully.
        /// </summary>
        Task<IEnumerable<PingState>> IPingStateDriver.RequestStates(IEnumerable<string> ips) =>
            Task.FromResult(ips.Select(ip => new PingState { Ip = ip, IsSuccess = true }));

        /// <summary>
        /// Records each event instead of dispatching it, so tests can count what was published.
        /// </summary>
        public Task PublishEventAsync<TEvent>(TEvent @event)
        {
            Published.Add(@event);
            return Task.CompletedTask;
        }

        public static ElmeRexContext MigratedContext()
        {
            // A new temporary folder per call keeps each test's database separate.
            var path = Path.Combine(Directory.CreateTempSubdirectory("elmerex-rules-").FullName, "database.db");
            var context = new ElmeRexContext(new DbContextOptionsBuilder().UseSqlite($"Data Source={path}").Options);
            // Applies the migrations so the schema is the program's.
            context.Database.Migrate();
            return context;
        }

        public static int AddPiranUnit(ElmeRexContext context)
        {
            var unit = new PiranVideoComplexModel { Name = "unit", CameraIp = "127.0.0.100", ControllerIp = "127.0.0.101",
                SecureObject = new SecureObjectModel { Name = "site" } };
            context.Add(unit);
            context.SaveChanges();
            return unit.Id;
        }
    }

    public class PiranStateRuleTests
    {
        [Fact]
        public async Task TemperatureAndHeaterFlagsChangeOnlyPastTheirBandAndASilentControllerKeepsThem()
        {
            using var context = TestDevices.MigratedContext();
            var unit = TestDevices.AddPiranUnit(context);
            var devices = new TestDevices();
            // Band options: maximum 40, minimum 5 and heater threshold 10, each crossed only at
            // the sensor accuracy of 2 beyond it.
            var service = new PiranComplexStateService(
                new PiranComplexStateServiceOptions { MinAllowableTemperature = 5, MaxAllowableTemperature = 40, HeaterSwitchOnTemperature = 10, TemperatureSensorAccurancy = 2 },
                devices, devices, context, NullLogger<PiranComplexStateService>.Instance, devices);

            // temperature, then the expected above-normal, below-normal and heater-normal flags
            var steps = new (int, bool, bool, bool)[]
            {
                (20, false, false, true), (41, false, false, true), (42, true, false, true), (39, true, false, true),
                (38, false, false, true), (9, false, false, true), (8, false, false, false), (11, false, false, false),
                (4, false, false, false), (3, false, true, false), (6, false, true, false), (7, false, false, false),
                (12, false, false, true), (0, false, true, false),
            };
            // Worked thresholds: above-normal sets at 42 = 40 + 2 (not at 41) and clears at 38 =
            // 40 − 2 (not at 39). Below-normal sets at 3 = 5 − 2 and clears at 7 = 5 + 2. The
            // heater turns not normal at 8 = 10 − 2 and normal again at 12 = 10 + 2. Between these
            // edges each flag keeps its previous value.
            foreach (var (temperature, above, below, heaterNormal) in steps)
            {
                devices.Reading = new PiranControllerState { ControllerIp = "127.0.0.101", Temperature = temperature, IsPowerSuplySwitchOn = true };
                // The test advances LoopNumber itself; Loop saves the state under that request id,
                // which the query below selects.
                service.LoopNumber++;
                await service.Loop();
                var state = await context.PiranComplexStates.AsNoTracking().SingleAsync(item => item.RequestId == service.LoopNumber);
                Assert.Equal((temperature, above, below, heaterNormal), (state.Temperature, state.IsTemperatureGreaterNormal, state.IsTemperatureLessNormal, state.IsHeaterNormal));
            }

            devices.Reading = null;
            service.LoopNumber++;
            await service.Loop();
            var silent = await context.PiranComplexStates.AsNoTracking().SingleAsync(item => item.RequestId == service.LoopNumber);
            Assert.False(silent.IsControllerResponded);
            // Below-normal, heater-not-normal and power-on from the last reading carry over to the
            // silent loop.
            Assert.Equal((0, true, false, true), (silent.Temperature, silent.IsTemperatureLessNormal, silent.IsHeaterNormal, silent.IsPowerSuplySwitchOn));
            // One completion event per loop: the 14 steps plus the silent loop.
            Assert.Equal(steps.Length + 1, devices.Published.OfType<PiranStateRequestCompletedEvent>().Count());
        }

        [Fact]
        public async Task EveryNthRequestMergesItsWindowAndOnlyTheLastStatesAreKept()
        {
            using var context = TestDevices.MigratedContext();
            var unit = TestDevices.AddPiranUnit(context);
            // Merge on every third request and keep the last four requests.
            var opts = new EventHandlerOptions { MergeStateCount = 3, SaveLastStatesCount = 4 };
            var store = new PiranStateStore();
            var devices = new TestDevices();
            // Six requests, each with Temperature equal to its request id; only request 5 has a
            // responding controller.
            for (var request = 1; request <= 6; request++)
                context.Add(new PiranComplexStateModel { RequestId = request, ComplexId = unit, DateTime = DateTime.UtcNow.AddSeconds(request),
                    IsControllerResponded = request == 5, Temperature = request });
            await context.SaveChangesAsync();
            var merger = new PiranUpdateActualStateHandler(context, store, devices, opts);

            // 5 is not a multiple of 3, so nothing is merged or published.
            await merger.HandleEventAsync(new PiranStateRequestCompletedEvent(5));
            Assert.Empty(devices.Published);
            // 6 is a multiple of 3, so the window is merged into one current state and
            // PiranStatesUpdatedEvent is published.
            await merger.HandleEventAsync(new PiranStateRequestCompletedEvent(6));
            var merged = Assert.Single(store.GetStates().CurrentStates);
            // The merged state shows a response although only request 5 responded, while its
            // temperature and request id come from request 6, the latest.
            Assert.True(merged.IsControllerResponded);
            Assert.Equal((6, 6L), (merged.Temperature, merged.RequestId));
            Assert.IsType<PiranStatesUpdatedEvent>(Assert.Single(devices.Published));

            // A merged Bsp state keeps the time and request of its latest reading.
            var camera = new BspVideoComplexModel { Name = "camera", CameraIp = "127.0.0.102", SecureObject = new SecureObjectModel { Name = "site" } };
            context.Add(camera);
            await context.SaveChangesAsync();
            var latest = DateTime.UtcNow;
            context.AddRange(new BspComplexStateModel { RequestId = 2, ComplexId = camera.Id, DateTime = latest.AddSeconds(-1) },
                new BspComplexStateModel { RequestId = 3, ComplexId = camera.Id, DateTime = latest, IsCameraPingSuccess = true, CameraMode = BSPCameraMode.Night });
            await context.SaveChangesAsync();
            var bspStore = new BspStateStore();
            // Request 3 triggers a Bsp merge too; the merged state must take request 3's time and
            // Night mode, not request 2's.
            await new BspUpdateActualStateHandler(context, bspStore, devices, opts).HandleEventAsync(new BspStateRequestCompletedEvent(3));
            var bspMerged = Assert.Single(bspStore.GetStates().CurrentStates);
            Assert.Equal((3L, latest, BSPCameraMode.Night), (bspMerged.RequestId, bspMerged.DateTime, bspMerged.CameraMode));

            // Removal after request 6 keeps the last four requests, 3 to 6.
            await new PiranRemoveStatesHandler(context, opts).HandleEventAsync(new PiranStateRequestCompletedEvent(6));
            Assert.Equal(new long[] { 3, 4, 5, 6 }, await context.PiranComplexStates.Select(item => item.RequestId).OrderBy(id => id).ToListAsync());
        }
    }

    public class SettingsRuleTests
    {
        private static List<ValidationResult> Validate(object model)
        {
            var results = new List<ValidationResult>();
            // Passing true validates every property, not only required ones, so range and
            // comparison rules run too.
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            return results;
        }

        [Fact]
        public void TheReloadTimeoutIsCheckedOnlyWithAutomaticReloadingOn()
        {
            // 1001 minutes is outside the allowed range, but it is flagged only while
            // ComplexAutoReloading is true.
            var model = new ServerConfigUpdateViewModel { Port = 5000, ComplexResponseTimeout = 500, ComplexAutoReloading = true, ComplexAutoReloadingTimeoutMinutes = 1001 };
            Assert.Equal(nameof(model.ComplexAutoReloadingTimeoutMinutes), Validate(model).Single().MemberNames.Single());
            model.ComplexAutoReloading = false;
            Assert.Empty(Validate(model));
            // 70000 is out of range for a port and becomes the only error.
            model.Port = 70000;
            Assert.Equal(nameof(model.Port), Validate(model).Single().MemberNames.Single());
        }

        [Fact]
        public void ANewPasswordNeedsSixCharactersAndTheSameConfirmation()
        {
            // The confirmation differs only in letter case and is still rejected.
            var model = new PasswordUpdateViewModel { CurrentPassword = "old", NewPassword = "secret", ConfirmPassword = "secreT" };
            Assert.Equal(nameof(model.ConfirmPassword), Validate(model).Single().MemberNames.Single());
            // "short" has 5 characters, one under the minimum; the matching confirmation leaves
            // the length as the only error.
            model.NewPassword = model.ConfirmPassword = "short";
            Assert.Equal(nameof(model.NewPassword), Validate(model).Single().MemberNames.Single());
        }

        [Fact]
        public void AnOlderAppConfigGetsTheAutomaticReloadingDefaults()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("elmerex-config-").FullName, "app-ext-config.json");
            // The file has no ComplexAutoReloading section.
            File.WriteAllText(path, "{\"Security\":{\"AdminPasswordHash\":\"ab\"},\"Hardware\":{\"Network\":{\"ResponseTimeout\":700}},\"CleanUpDbService\":{\"DeleteOldLogs\":false}}");
            var config = new AppConfigHelper(path).GetConfig();
            // The missing section gets the defaults, reloading on and 10 minutes, while values
            // present in the file, such as ResponseTimeout 700, are kept.
            Assert.True(config.ComplexAutoReloading.ReloadComplexAutomatically);
            Assert.Equal(10, config.ComplexAutoReloading.ReloadTimeoutMinutes);
            Assert.Equal(700, config.Hardware.Network.ResponseTimeout);
        }
    }
}
