/*
 * Drives the running server end to end against camera and controller servers that this process
 * serves on loopback addresses. Each of those servers reads its behaviour from a JSON state file
 * that the tests rewrite. DeviceStandIns starts the servers once for the class and gives write and
 * read access to their state files. DeviceTests sets a device state, creates sites and units
 * through the server's HTTP API, then polls the API or the database until the polling, logging,
 * command or clean-up result appears. All tests share one ServerFixture through the "server"
 * collection and one DeviceStandIns, so an address reused across tests keeps whatever state an
 * earlier test left unless the test sets it first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ElmeRex.BackgroundServices;
using ElmeRex.Configuration;
using ElmeRex.Context.Models;
using ElmeRex.EventBus.Events;
using ElmeRex.Hardware;
using ElmeRex.States;
using JKang.EventBus;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;
using CameraStandIn = ElmeRex.Stubs.BspCamera.Program;
using ControllerStandIn = ElmeRex.Stubs.PiranController.Program;

namespace ElmeRex.Tests
{
    /// <summary>
    /// The device stand-ins, served in this process: Bsp cameras on 127.0.0.8x:80 and Piran
    /// controllers on 127.0.0.7x at the ports of the shipped appsettings.json.
    /// </summary>
    public class DeviceStandIns : IDisposable
    {
        /// <summary>
        /// Cancelled by Dispose; every device server started in the constructor is given this
        /// token.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public DeviceStandIns()
        {
            // One temporary folder holds the state files of all ten device servers, one file per
            // address as given by StatePath.
            Folder = Directory.CreateTempSubdirectory("elmerex-devices-").FullName;
            // Reading the ports from the appsettings.json copied beside the tests keeps the
            // controller servers on the ports that file configures.
            var ports = ControllerStandIn.Ports(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
            // Serves addresses ending 81 to 85 for cameras and 71 to 75 for controllers. Units
            // pointed at other loopback addresses, such as .79 or .90 to .94, never get a device
            // reply.
            for (var i = 1; i <= 5; i++)
            {
                CameraStandIn.Serve(IPAddress.Parse($"127.0.0.8{i}"), Folder, _stop.Token);
                ControllerStandIn.Serve(IPAddress.Parse($"127.0.0.7{i}"), ports, Folder, _stop.Token);
            }
        }

        public string Folder { get; }

        /// <summary>
        /// Replaces the whole state file of the device at that address with the serialized
        /// anonymous object, property names as written; for example, Answers = false makes the
        /// device stop replying.
        /// </summary>
        public void SetCamera(string ip, object state) => Write(CameraStandIn.StatePath(Folder, ip), state);

        public void SetController(string ip, object state) => Write(ControllerStandIn.StatePath(Folder, ip), state);

        /// <summary>
        /// Renamed into place, so the stand-in never reads half a file.
        /// </summary>
        private static void Write(string path, object state)
        {
            // The temporary file sits beside the target, so the overwriting move stays within one
            // folder.
            File.WriteAllText(path + ".test", JsonSerializer.Serialize(state));
            File.Move(path + ".test", path, true);
        }

        /// <summary>
        /// Reads back what the camera server recorded, such as its Reboots or WiperRuns counts; the
        /// file is parsed afresh on each call.
        /// </summary>
        public JsonElement Camera(string ip) => JsonDocument.Parse(File.ReadAllText(CameraStandIn.StatePath(Folder, ip))).RootElement;

        public JsonElement Controller(string ip) => JsonDocument.Parse(File.ReadAllText(ControllerStandIn.StatePath(Folder, ip))).RootElement;

        public void Dispose() => _stop.Cancel();
    }

    /// <summary>
    /// The collection shares one ServerFixture with the other classes in it and keeps them from
    /// running in parallel; the class fixture gives every test here the same device servers.
    /// </summary>
    [Collection("server")]
    public class DeviceTests : IClassFixture<DeviceStandIns>
    {
        private readonly ServerFixture _server;
        private readonly DeviceStandIns _devices;

        public DeviceTests(ServerFixture server, DeviceStandIns devices)
        {
            _server = server;
            _devices = devices;
        }

        /// <summary>
        /// Returns null while the unit has no state yet (error status or empty body), so callers
        /// keep polling instead of failing on a parse.
        /// </summary>
        private async Task<JsonElement?> State(int unit)
        {
            var response = await _server.Send(HttpMethod.Get, $"/api/complexStates/{unit}");
            var text = await response.Content.ReadAsStringAsync();
            return response.IsSuccessStatusCode && text.Length > 0 ? JsonDocument.Parse(text).RootElement : null;
        }

        /// <summary>
        /// Retries through ServerFixture.Eventually until a state exists and passes the condition;
        /// what is the label handed to Eventually.
        /// </summary>
        private Task WaitForState(int unit, Func<JsonElement, bool> condition, string what) =>
            ServerFixture.Eventually(async () => await State(unit) is JsonElement state && condition(state), what);

        /// <summary>
        /// Checks the database directly rather than the API, opening a fresh context for each try.
        /// </summary>
        private Task WaitForLog(int unit, VideoComplexLogType type) =>
            ServerFixture.Eventually(async () =>
            {
                using var db = _server.NewContext();
                return await db.VideoComplexLogs.AnyAsync(log => log.VideoComplexId == unit && log.MessageId == (int)type);
            }, $"log {type} of unit {unit}");

        [Fact]
        public async Task PollingShowsTheDevicesStatesAndSilentDevicesAsLost()
        {
            _devices.SetController("127.0.0.71", new { Temperature = 27, Light = true, Heater = true });
            _devices.SetCamera("127.0.0.81", new { Mode = 2 });
            var site = await _server.CreateSite("Polled");
            // Kind 1 takes a camera and a controller address, kind 2 only a camera address.
            var piran = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.71");
            var bsp = await _server.CreateUnit(site, 2, "127.0.0.81");

            await WaitForState(piran, state => state.GetProperty("controllerConnection").GetBoolean() && state.GetProperty("temperature").GetInt32() == 27
                && state.GetProperty("light").GetBoolean() && state.GetProperty("heater").GetBoolean() && state.GetProperty("cameraConnection").GetBoolean(), "Piran state");
            await WaitForState(bsp, state => state.GetProperty("cameraConnection").GetBoolean() && state.GetProperty("cameraMode").GetInt32() == 2, "Bsp state");
            // The list endpoint must include the Bsp unit too, not only the per-unit endpoint.
            Assert.Contains((await _server.Get("/api/complexStates")).EnumerateArray(), state => state.GetProperty("videoComplexId").GetInt32() == bsp);

            // Silencing both devices must turn each connection flag false on a later poll.
            _devices.SetController("127.0.0.71", new { Answers = false });
            _devices.SetCamera("127.0.0.81", new { Answers = false });
            await WaitForState(piran, state => !state.GetProperty("controllerConnection").GetBoolean(), "controller lost");
            await WaitForState(bsp, state => !state.GetProperty("cameraConnection").GetBoolean(), "camera lost");
        }

        [Fact]
        public async Task EveryTransitionIsLoggedAndTheLogIsFiltered()
        {
            _devices.SetController("127.0.0.72", new { Temperature = 20 });
            _devices.SetCamera("127.0.0.82", new { });
            var site = await _server.CreateSite("Logged");
            var piran = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.72");
            var bsp = await _server.CreateUnit(site, 2, "127.0.0.82");
            await WaitForState(piran, state => state.GetProperty("controllerConnection").GetBoolean(), "controller answers");
            await WaitForState(bsp, state => state.GetProperty("cameraConnection").GetBoolean(), "camera answers");

            // Each step rewrites the whole controller state and names every log entry that
            // transition must add. The temperature steps rely on the server's configured band: 45
            // is above it, and 0 is below both it and the heater threshold.
            var steps = new (object State, VideoComplexLogType[] Logs)[]
            {
                (new { Power = false }, new[] { VideoComplexLogType.PowerSupplyOff }),
                (new { Power = true }, new[] { VideoComplexLogType.PowerSupplyOn }),
                (new { Answers = false }, new[] { VideoComplexLogType.ControllerConnectionOff }),
                (new { Answers = true }, new[] { VideoComplexLogType.ControllerConnectionOn }),
                (new { Temperature = 45 }, new[] { VideoComplexLogType.TemperatureRoseAboveNormal }),
                (new { Temperature = 20 }, new[] { VideoComplexLogType.TemperatureDroppedToNormal }),
                (new { Temperature = 0 }, new[] { VideoComplexLogType.TemperatureDroppedBelowNormal, VideoComplexLogType.HeaterIsNotNormal }),
                (new { Temperature = 20 }, new[] { VideoComplexLogType.TemperatureRoseToNormal, VideoComplexLogType.HeaterIsNormal }),
            };
            // Each step waits for its entries before the next, so two transitions are never folded
            // into one poll.
            foreach (var (state, logs) in steps)
            {
                _devices.SetController("127.0.0.72", state);
                foreach (var log in logs)
                    await WaitForLog(piran, log);
            }
            _devices.SetCamera("127.0.0.82", new { Answers = false });
            await WaitForLog(bsp, VideoComplexLogType.CameraConnectionOff);
            _devices.SetCamera("127.0.0.82", new { });
            await WaitForLog(bsp, VideoComplexLogType.CameraConnectionOn);

            // A two-hour window around now that contains every entry this test made.
            var range = $"startDate={DateTime.UtcNow.AddHours(-1):O}&endDate={DateTime.UtcNow.AddHours(1):O}";
            var piranLogs = await _server.Get($"/api/logs?{range}&complexId={piran}");
            // 10 = one entry for each of the first six steps plus two for each of the last two.
            Assert.Equal(10, piranLogs.GetArrayLength());
            // The last entry returned is the first transition, PowerSupplyOff, so the list runs
            // newest first.
            Assert.Equal("Пропало питание видеокомплекса", piranLogs.EnumerateArray().Last().GetProperty("message").GetString());
            // The search narrows the unit's log to its two power entries, PowerSupplyOff and
            // PowerSupplyOn.
            var power = await _server.Get($"/api/logs?{range}&complexId={piran}&search=ПИТАНИЕ");
            Assert.Equal(2, power.GetArrayLength());
            // Filtering by site adds the Bsp unit's two camera entries: 10 + 2 = 12.
            Assert.Equal(12, (await _server.Get($"/api/logs?{range}&objectId={site}")).GetArrayLength());
        }

        [Fact]
        public async Task CommandsReachTheDevicesAndSilentDevicesGive304()
        {
            _devices.SetController("127.0.0.73", new { Ip = "127.0.0.73" });
            _devices.SetCamera("127.0.0.83", new { });
            var site = await _server.CreateSite("Commanded");
            var piran = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.73");
            var bsp = await _server.CreateUnit(site, 2, "127.0.0.83");
            await WaitForState(bsp, state => state.GetProperty("cameraConnection").GetBoolean(), "camera answers");

            // A Piran restart goes to the controller, whose CameraRestarts count is read right
            // after the response and must already be 1.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/restart")).StatusCode);
            Assert.Equal(1, _devices.Controller("127.0.0.73").GetProperty("CameraRestarts").GetInt32());
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{bsp}/restart")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{bsp}/wiper")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{bsp}/light", true)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{bsp}/mode", 1)).StatusCode);
            // Mode 1 shows in the API state at once, without waiting for another poll.
            Assert.Equal(1, (await State(bsp)).Value.GetProperty("cameraMode").GetInt32());
            var camera = _devices.Camera("127.0.0.83");
            Assert.Equal((1, 1, true, 1), (camera.GetProperty("Reboots").GetInt32(), camera.GetProperty("WiperRuns").GetInt32(),
                camera.GetProperty("Light").GetBoolean(), camera.GetProperty("Mode").GetInt32()));
            // Wiper and mode commands are refused with 400 for a Piran unit.
            Assert.Equal(HttpStatusCode.BadRequest, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/wiper")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/mode", 1)).StatusCode);

            var badMask = new { ip = "127.0.0.73", mask = "255.0.255.0", gateway = "127.0.0.254" };
            Assert.Equal(HttpStatusCode.BadRequest, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/netParams", badMask)).StatusCode);
            var netParams = new { ip = "127.0.0.73", mask = "255.255.255.0", gateway = "127.0.0.254" };
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/netParams", netParams)).StatusCode);
            // The unit's stored mask changes with the request, while the gateway reaches the
            // controller later, hence the polling just below.
            Assert.Equal("255.255.255.0", (await _server.Get($"/api/videoComplexes/{piran}")).GetProperty("controllerNetMask").GetString());
            await ServerFixture.Eventually(() => Task.FromResult(_devices.Controller("127.0.0.73").GetProperty("Gateway").GetString() == "127.0.0.254"), "gateway set");

            // A camera that keeps the connection open after its reply is read until the timeout.
            _devices.SetCamera("127.0.0.83", new { KeepsOpen = true, Mode = 2 });
            await WaitForState(bsp, state => state.GetProperty("cameraConnection").GetBoolean() && state.GetProperty("cameraMode").GetInt32() == 2, "mode of a camera keeping the connection");
            // The wiper command must still succeed while the camera holds the connection open
            // after replying.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{bsp}/wiper")).StatusCode);

            _devices.SetController("127.0.0.73", new { Answers = false });
            _devices.SetCamera("127.0.0.83", new { Answers = false });
            // 304 is the answer when the device does not reply to the command.
            Assert.Equal((HttpStatusCode)304, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/restart")).StatusCode);
            Assert.Equal((HttpStatusCode)304, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{bsp}/light", false)).StatusCode);
        }

        [Fact]
        public async Task AControllerReplyAfterTheTimeoutIsNotHandedToTheNextCommand()
        {
            var site = await _server.CreateSite("Late");
            var piran = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.75");
            // Once its settings are read, no other exchange with the controller comes between.
            await ServerFixture.Eventually(async () => (await _server.Get($"/api/videoComplexes/{piran}")).GetProperty("controllerGateway").ValueKind == JsonValueKind.String, "settings read");
            // Silenced only after the settings read, so the restart below gets no reply and the
            // driver waits out its timeout.
            _devices.SetController("127.0.0.75", new { Answers = false });
            Assert.Equal((HttpStatusCode)304, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/restart")).StatusCode);

            // The driver's own UDP port, taken from its registered options.
            var driver = new IPEndPoint(IPAddress.Loopback, _server.Services.GetRequiredService<PiranComplexDriverOptions>().LocalPort);
            var ok = Encoding.ASCII.GetBytes("OK\r\n");
            // Bound to the controller's address with any free port, so the datagram arrives with
            // the controller's address as its source.
            using var controller = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.75"), 0));
            // An OK arriving after the failed restart; it must not be taken as the answer to the
            // next command.
            await controller.SendAsync(ok, ok.Length, driver);
            // Time for the driver's listener to take the late reply before the next command.
            await Task.Delay(1000);
            // Still 304, so the late OK was discarded rather than kept for this command.
            Assert.Equal((HttpStatusCode)304, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/restart")).StatusCode);

            // Replies that come together: the first answers, the others are dropped.
            var restart = _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/restart");
            // Sends bursts of three OKs every 50 ms until the restart returns, so replies are
            // arriving while it waits.
            while (!restart.IsCompleted)
            {
                for (var i = 0; i < 3; i++)
                    await controller.SendAsync(ok, ok.Length, driver);
                await Task.Delay(50);
            }
            Assert.Equal(HttpStatusCode.OK, (await restart).StatusCode);

            // An empty state makes the controller answer again.
            _devices.SetController("127.0.0.75", new { });
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/restart")).StatusCode);
            // The state file was rewritten empty just above, so the count starts from zero and 1
            // is this restart alone.
            Assert.Equal(1, _devices.Controller("127.0.0.75").GetProperty("CameraRestarts").GetInt32());
        }

        [Fact]
        public async Task MissingNetworkSettingsAreReadFromTheController()
        {
            _devices.SetController("127.0.0.74", new { Gateway = "127.0.0.254", Mask = "255.255.255.0" });
            var site = await _server.CreateSite("Configured");
            var answering = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.74");
            var silent = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.79");

            await ServerFixture.Eventually(async () => (await _server.Get($"/api/videoComplexes/{answering}")).GetProperty("controllerGateway").GetString() == "127.0.0.254", "gateway read");
            Assert.Equal("255.255.255.0", (await _server.Get($"/api/videoComplexes/{answering}")).GetProperty("controllerNetMask").GetString());
            // The gateway of a unit whose controller never answers stays null.
            Assert.Equal(JsonValueKind.Null, (await _server.Get($"/api/videoComplexes/{silent}")).GetProperty("controllerGateway").ValueKind);
        }

        [Fact]
        public async Task CamerasLostLongEnoughAreReloadedWhenTheirUnitAllowsIt()
        {
            var site = await _server.CreateSite("Reloaded");
            // Controllers 71 and 72 are shared with other tests, so their CameraRestarts counts
            // are reset to 0 before anything is counted.
            var allowed = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.71");
            var refused = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.72");
            _devices.SetController("127.0.0.71", new { CameraRestarts = 0 });
            _devices.SetController("127.0.0.72", new { CameraRestarts = 0 });
            // Turns automatic reloading off for this unit only.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{refused}/autoReloadingEnabled", false)).StatusCode);
            // No loopback camera fails its ping, so the lost cameras are pushed through the
            // program's own store and bus; the polling may replace them in between, hence the
            // repeats below.
            async Task<bool> PushLostCamerasAndSeeReload()
            {
                var services = _server.Services;
                // Only the controller, power and heater flags are set; the camera fields keep
                // their defaults.
                services.GetRequiredService<IPiranStateStore>().PushStates(new[] { allowed, refused }
                    .Select(id => new PiranComplexStateModel { ComplexId = id, IsControllerResponded = true, IsPowerSuplySwitchOn = true, IsHeaterNormal = true })
                    .ToList());
                // The event makes the program act on the pushed states as it would after a poll.
                await services.GetRequiredService<IEventPublisher>().PublishEventAsync(new PiranStatesUpdatedEvent());
                using var db = _server.NewContext();
                // Only an AutoReloading entry for the allowed unit counts as success.
                return await db.VideoComplexLogs.AnyAsync(log => log.VideoComplexId == allowed && log.MessageId == (int)VideoComplexLogType.AutoReloading);
            }
            // Edits the app-ext-config.json in the running server's folder.
            var appConfig = new AppConfigHelper(Path.Combine(_server.Folder, "app-ext-config.json"));
            // With a 10-minute timeout, cameras lost only just now are not yet due, so one push
            // must not reload.
            appConfig.PrepareChange().SetComplexAutoReloading(true).SetComplexAutoReloadingTimeout(10).Save();
            Assert.False(await PushLostCamerasAndSeeReload());
            Assert.Equal(0, _devices.Controller("127.0.0.71").GetProperty("CameraRestarts").GetInt32());
            // A timeout of 0 makes a lost camera due at once.
            appConfig.PrepareChange().SetComplexAutoReloadingTimeout(0).Save();
            try
            {
                await ServerFixture.Eventually(PushLostCamerasAndSeeReload, "automatic reload");
            }
            finally
            {
                // Restored even when the wait fails, because this config file belongs to the
                // server that the later tests share.
                appConfig.PrepareChange().SetComplexAutoReloadingTimeout(10).Save();
            }

            // At least one, because the repeated pushes may trigger more than one reload.
            Assert.True(_devices.Controller("127.0.0.71").GetProperty("CameraRestarts").GetInt32() >= 1);
            // The refused unit's controller got no restart and, as checked below, no AutoReloading
            // entry.
            Assert.Equal(0, _devices.Controller("127.0.0.72").GetProperty("CameraRestarts").GetInt32());
            using var check = _server.NewContext();
            Assert.False(await check.VideoComplexLogs.AnyAsync(log => log.VideoComplexId == refused && log.MessageId == (int)VideoComplexLogType.AutoReloading));
        }

        [Fact]
        public async Task PollingGoesOnAfterAUnitIsPurgedDuringAPass()
        {
            // Both devices start silent, so each pass waits out their timeouts.
            _devices.SetCamera("127.0.0.84", new { Answers = false });
            _devices.SetController("127.0.0.74", new { Answers = false });
            var site = await _server.CreateSite("Polled on");
            var bsp = await _server.CreateUnit(site, 2, "127.0.0.84");
            var piran = await _server.CreateUnit(site, 1, "127.0.0.70", "127.0.0.74");
            var purgedSite = await _server.CreateSite("Purged");
            var purgedBsp = await _server.CreateUnit(purgedSite, 2, "127.0.0.94");
            var purgedPiran = await _server.CreateUnit(purgedSite, 1, "127.0.0.70", "127.0.0.94");
            // Each pass lasts over 500 ms (the held camera, the controllers' reply wait) and the
            // next starts at once, so the passes under way have read the units and save after the
            // purge.
            await ServerFixture.Eventually(async () =>
            {
                using var db = _server.NewContext();
                return await db.BspComplexStates.AnyAsync(state => state.ComplexId == purgedBsp)
                    && await db.PiranComplexStates.AnyAsync(state => state.ComplexId == purgedPiran);
            }, "states of the units to purge");
            // Deletes the site, then backdates DateDeleted two days so the clean-up sees it as
            // deleted over a day ago.
            await _server.Send(HttpMethod.Delete, $"/api/secureObjects/{purgedSite}");
            using (var db = _server.NewContext())
            {
                (await db.SecureObjects.SingleAsync(item => item.Id == purgedSite)).DateDeleted = DateTime.UtcNow.AddDays(-2);
                await db.SaveChangesAsync();
            }
            // Runs one clean-up pass directly through the registered hosted service.
            await _server.Services.GetServices<IHostedService>().OfType<CleanUpDbService>().Single().Loop();

            // Once the devices answer, connection flags turning true show that the polling
            // survived the purge.
            _devices.SetCamera("127.0.0.84", new { });
            _devices.SetController("127.0.0.74", new { });
            await WaitForState(bsp, state => state.GetProperty("cameraConnection").GetBoolean(), "camera answers");
            await WaitForState(piran, state => state.GetProperty("controllerConnection").GetBoolean(), "controller answers");
        }

        [Fact]
        public async Task CleanUpPurgesItemsDeletedOverADayAgoAndOldLogs()
        {
            // The setup covers several cases: a site and its unit deleted two days ago, a unit
            // deleted two days ago in a kept site, a unit deleted just now, a unit never deleted,
            // and a site restored after a failed pass.
            var oldSite = await _server.CreateSite("Deleted long ago");
            var oldUnit = await _server.CreateUnit(oldSite, 2, "127.0.0.90");
            var site = await _server.CreateSite("Kept");
            var deletedUnit = await _server.CreateUnit(site, 2, "127.0.0.91");
            var freshlyDeleted = await _server.CreateUnit(site, 2, "127.0.0.92");
            var keptUnit = await _server.CreateUnit(site, 2, "127.0.0.93");
            var restoredSite = await _server.CreateSite("Restored after a failed clean-up");
            await _server.Send(HttpMethod.Delete, $"/api/secureObjects/{oldSite}");
            await _server.Send(HttpMethod.Delete, $"/api/secureObjects/{restoredSite}");
            await _server.Send(HttpMethod.Delete, $"/api/videoComplexes/{deletedUnit}");
            await _server.Send(HttpMethod.Delete, $"/api/videoComplexes/{freshlyDeleted}");
            using (var db = _server.NewContext())
            {
                // Two days back puts these past the one-day limit; freshlyDeleted keeps today's
                // deletion date.
                var twoDaysAgo = DateTime.UtcNow.AddDays(-2);
                (await db.SecureObjects.SingleAsync(item => item.Id == oldSite)).DateDeleted = twoDaysAgo;
                (await db.SecureObjects.SingleAsync(item => item.Id == restoredSite)).DateDeleted = twoDaysAgo;
                (await db.VideoComplexes.SingleAsync(item => item.Id == deletedUnit)).DateDeleted = twoDaysAgo;
                // The fresh entry of deletedUnit must go with its unit. keptUnit's four-month-old
                // entry is an old log to purge, while its fresh entry, MessageId 6, must stay.
                db.AddRange(
                    new VideoComplexLogModel { VideoComplexId = deletedUnit, MessageId = 5, DateTime = DateTime.UtcNow },
                    new VideoComplexLogModel { VideoComplexId = keptUnit, MessageId = 5, DateTime = DateTime.UtcNow.AddMonths(-4) },
                    new VideoComplexLogModel { VideoComplexId = keptUnit, MessageId = 6, DateTime = DateTime.UtcNow });
                await db.SaveChangesAsync();
            }
            // A pass whose save fails, then a site is restored: the next pass must keep it.
            var cleanUp = _server.Services.GetServices<IHostedService>().OfType<CleanUpDbService>().Single();
            // This SQLite trigger aborts any delete from SecureObject, so the pass fails with
            // DbUpdateException when it saves.
            using (var db = _server.NewContext())
                await db.Database.ExecuteSqlRawAsync("CREATE TRIGGER HoldDeletes BEFORE DELETE ON SecureObject BEGIN SELECT RAISE(ABORT, 'held'); END");
            await Assert.ThrowsAnyAsync<DbUpdateException>(cleanUp.Loop);
            using (var db = _server.NewContext())
                await db.Database.ExecuteSqlRawAsync("DROP TRIGGER HoldDeletes");
            // The site is restored between the failed pass and the next one.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/secureObjects/{restoredSite}/restore")).StatusCode);

            // The second pass must decide afresh and keep the restored site.
            await cleanUp.Loop();

            using var check = _server.NewContext();
            Assert.True(await check.SecureObjects.AnyAsync(item => item.Id == restoredSite));
            Assert.False(await check.SecureObjects.AnyAsync(item => item.Id == oldSite));
            Assert.False(await check.VideoComplexes.AnyAsync(item => item.Id == oldUnit || item.Id == deletedUnit));
            // Deleted less than a day ago, so it is kept.
            Assert.True(await check.VideoComplexes.AnyAsync(item => item.Id == freshlyDeleted));
            // Only the fresh entry is left for the kept unit.
            Assert.Equal(new[] { 6 }, await check.VideoComplexLogs.Where(log => log.VideoComplexId == keptUnit).Select(log => log.MessageId).ToListAsync());
        }
    }
}
