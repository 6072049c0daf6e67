/*
 * Drives the running server end to end through the fixture: HTTP calls with JSON bodies, a SignalR
 * hub client, direct writes to the SQLite database, and reads of the config files the server
 * writes. All tests share one server and one database, so each test makes its own sites and units
 * and checks only the ids it got back or counts scoped to its own records. One test starts a
 * second server as a child process to check that it fails on a busy port. The settings test
 * changes the port, the password and other settings and then resets them, and it sets the password
 * back at its end so later sign-ins with ServerFixture.Password still work.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using DotNet.Helpers;
using ElmeRex.Configuration;
using ElmeRex.Context.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace ElmeRex.Tests
{
    [Collection("server")]
    public class ServerTests
    {
        private readonly ServerFixture _server;

        /// <summary>
        /// xUnit passes in the fixture shared by the "server" collection.
        /// </summary>
        public ServerTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task StartCreatesTheExternalFilesAndMigratesTheDatabase()
        {
            Assert.True(File.Exists(Path.Combine(_server.Folder, "app-ext-config.json")));
            Assert.True(File.Exists(Path.Combine(_server.Folder, "host-ext-config.json")));
            using var db = _server.NewContext();
            // The fixture's start applied exactly five migrations and left none pending.
            Assert.Equal(5, db.Database.GetAppliedMigrations().Count());
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
            // Right after start the message table holds exactly 13 rows.
            Assert.Equal(13, await db.Set<VideoComplexLogMessageModel>().CountAsync());

            // A start on a port in use ends the program with an error instead of serving nothing.
            var folder = Directory.CreateTempSubdirectory("elmerex-busy-").FullName;
            ServerFixture.CopySettingsFiles(folder);
            // A dual-mode listener on the IPv6 wildcard also takes IPv4 connections, so the port
            // is busy whichever address family the server binds.
            using var busy = new TcpListener(IPAddress.IPv6Any, 0) { Server = { DualMode = true } };
            busy.Start();
            File.WriteAllText(Path.Combine(folder, "host-ext-config.json"), $"{{\"Port\":{((IPEndPoint)busy.LocalEndpoint).Port}}}");
            // Runs as a separate process because the test checks the exit code; the working
            // directory makes the child read this folder's config files.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ElmeRex.Server.dll")) { WorkingDirectory = folder, RedirectStandardOutput = true };
            using var server = Process.Start(start);
            // Reading output starts before the wait so a full output pipe cannot block the child
            // while it is being waited on.
            var output = server.StandardOutput.ReadToEndAsync();
            // Waits up to 60 seconds; a child still running is killed along with its child
            // processes before the assertion fails.
            var ended = server.WaitForExit(60000);
            if (!ended)
                server.Kill(true);
            Assert.True(ended, "the server still runs");
            Assert.Equal(1, server.ExitCode);
            Assert.Contains("address already in use", await output, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public async Task AnyOtherPathReturnsThePlaceholderPage()
        {
            // No token is sent, and any path outside the API gets 200 with the copied index.html.
            var response = await _server.Send(HttpMethod.Get, "/some/client/route", signedIn: false);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("single-page front end", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AdminSignsInWithTheRightPasswordOnly()
        {
            // An unsalted MD5 hash, as shipped, is replaced with a salted one at the sign-in.
            var appConfig = new AppConfigHelper(Path.Combine(_server.Folder, "app-ext-config.json"));
            var md5 = await new Md5HashHelper().CalculateHashAsync(ServerFixture.Password);
            // Restores a plain MD5 hash, because the fixture's sign-in may already have replaced
            // it.
            appConfig.PrepareChange().SetAdminPasswordHash(md5).Save();
            var right = await _server.Send(HttpMethod.Post, "/api/auth", ServerFixture.Password, false);
            Assert.Equal(HttpStatusCode.OK, right.StatusCode);
            Assert.Contains("accessToken", await right.Content.ReadAsStringAsync());
            // The stored hash changed at sign-in, and the next line shows the same password still
            // works with the new hash.
            Assert.NotEqual(md5, appConfig.GetConfig().Security.AdminPasswordHash);
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, "/api/auth", ServerFixture.Password, false)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await _server.Send(HttpMethod.Post, "/api/auth", "wrong", false)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await _server.Send(HttpMethod.Post, "/api/auth", "", false)).StatusCode);

            // Refresh needs a bearer token; with the token, Get below returns the admin identity.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Send(HttpMethod.Get, "/api/auth/refresh", signedIn: false)).StatusCode);
            var refreshed = await _server.Get("/api/auth/refresh");
            Assert.Equal("admin", refreshed.GetProperty("identifier").GetString());
        }

        [Fact]
        public async Task SitesAreCreatedRenamedDeletedAndRestored()
        {
            // Creating a site without a token gives 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Send(HttpMethod.Post, "/api/secureObjects", new { name = "x" }, false)).StatusCode);
            var id = await _server.CreateSite("North gate");

            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Put, $"/api/secureObjects/{id}", new { name = "South gate" })).StatusCode);
            Assert.Equal("South gate", (await _server.Get($"/api/secureObjects/{id}")).GetProperty("name").GetString());
            // 99999 is an id no site has, so the update gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _server.Send(HttpMethod.Put, "/api/secureObjects/99999", new { name = "x" })).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Delete, $"/api/secureObjects/{id}")).StatusCode);
            // Once deleted, a site is gone from the list and its GET gives 404, yet restoring the
            // same id brings it back.
            Assert.DoesNotContain((await _server.Get("/api/secureObjects")).EnumerateArray(), site => site.GetProperty("id").GetInt32() == id);
            Assert.Equal(HttpStatusCode.NotFound, (await _server.Send(HttpMethod.Get, $"/api/secureObjects/{id}")).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/secureObjects/{id}/restore")).StatusCode);
            Assert.Contains((await _server.Get("/api/secureObjects")).EnumerateArray(), site => site.GetProperty("id").GetInt32() == id);
        }

        [Fact]
        public async Task UnitsAreCreatedChangedMovedDeletedAndRestored()
        {
            var site = await _server.CreateSite("Depot");
            var otherSite = await _server.CreateSite("Yard");
            // "controller" is not an IP address, so a Piran unit with it is rejected with 400.
            var badController = await _server.Send(HttpMethod.Post, "/api/videoComplexes",
                new { secureObjectId = site, name = "bad", cameraIp = "127.0.0.50", controllerIp = "controller", videoComplexType = 1 });
            Assert.Equal(HttpStatusCode.BadRequest, badController.StatusCode);

            // Type 1 (Piran) takes a controller IP and type 2 (Bsp) does not; each test uses its
            // own loopback addresses.
            var piran = await _server.CreateUnit(site, 1, "127.0.0.50", "127.0.0.51");
            var bsp = await _server.CreateUnit(site, 2, "127.0.0.52");
            Assert.Equal(2, (await _server.Get($"/api/videoComplexes/secureObject/{site}")).GetArrayLength());
            Assert.Equal("127.0.0.51", (await _server.Get($"/api/videoComplexes/{piran}")).GetProperty("controllerIp").GetString());
            // The server lists exactly two unit types.
            Assert.Equal(2, (await _server.Get("/api/videoComplexes/types")).GetArrayLength());

            // Changing the Bsp unit to type 1 replaces it: its old id then gives 404, and the site
            // holds one new unit of type 1 besides the Piran.
            var toPiran = await _server.Send(HttpMethod.Put, $"/api/videoComplexes/{bsp}",
                new { name = "now piran", cameraIp = "127.0.0.52", controllerIp = "127.0.0.53", videoComplexType = 1 });
            Assert.Equal(HttpStatusCode.OK, toPiran.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _server.Send(HttpMethod.Get, $"/api/videoComplexes/{bsp}")).StatusCode);
            var replaced = (await _server.Get($"/api/videoComplexes/secureObject/{site}")).EnumerateArray().Single(unit => unit.GetProperty("id").GetInt32() != piran);
            Assert.Equal(1, replaced.GetProperty("videoComplexType").GetInt32());

            // The body is the target site id as a bare JSON number; an unknown site gives 404.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/secureObject", otherSite)).StatusCode);
            Assert.Equal(otherSite, (await _server.Get($"/api/videoComplexes/{piran}")).GetProperty("secureObjectId").GetInt32());
            Assert.Equal(HttpStatusCode.NotFound, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/secureObject", 99999)).StatusCode);

            // The body is a bare JSON false.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/autoReloadingEnabled", false)).StatusCode);
            Assert.False((await _server.Get($"/api/videoComplexes/{piran}")).GetProperty("autoReloadingEnabled").GetBoolean());

            // Delete and restore of a unit behave as they do for sites: 404 after the delete, 200
            // after the restore.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Delete, $"/api/videoComplexes/{piran}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _server.Send(HttpMethod.Get, $"/api/videoComplexes/{piran}")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, $"/api/videoComplexes/{piran}/restore")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Get, $"/api/videoComplexes/{piran}")).StatusCode);
        }

        [Fact]
        public async Task ReportsCountTheLogRowsOfTheirKind()
        {
            var site = await _server.CreateSite("Analytics");
            var unit = await _server.CreateUnit(site, 2, "127.0.0.60");
            // Log rows are written straight into the database, outside the API: two connection-off
            // events and one each of four others, all at the current time.
            using (var db = _server.NewContext())
            {
                foreach (var type in new[] { VideoComplexLogType.CameraConnectionOff, VideoComplexLogType.CameraConnectionOff,
                    VideoComplexLogType.CameraConnectionOn, VideoComplexLogType.PowerSupplyOff,
                    VideoComplexLogType.TemperatureRoseAboveNormal, VideoComplexLogType.TemperatureDroppedBelowNormal })
                    db.Add(new VideoComplexLogModel { VideoComplexId = unit, MessageId = (int)type, DateTime = DateTime.UtcNow });
                await db.SaveChangesAsync();
            }
            // The window spans an hour either side of now, written in round-trip format, and
            // complexId names this test's unit.
            var range = $"startDate={DateTime.UtcNow.AddHours(-1):O}&endDate={DateTime.UtcNow.AddHours(1):O}&complexId={unit}";

            // The two CameraConnectionOff rows count and CameraConnectionOn does not, so the count
            // is 2.
            Assert.Equal(2, (await _server.Get("/api/analytics/connection-loss?" + range))[0].GetProperty("count").GetInt32());
            var problems = (await _server.Get("/api/analytics/problems?" + range))[0];
            // Power-off, temperature-above and temperature-below events each appear once, so each
            // count is 1.
            Assert.Equal(1, problems.GetProperty("powerLossCount").GetInt32());
            Assert.Equal(1, problems.GetProperty("overheatingCount").GetInt32());
            Assert.Equal(1, problems.GetProperty("undercoolingCount").GetInt32());
            // The per-unit report counts the same two connection-off rows and includes the unit's
            // site.
            var byUnit = (await _server.Get("/api/analytics/complex-connection-loss?" + range))[0];
            Assert.Equal(2, byUnit.GetProperty("connectioLossCount").GetInt32());
            Assert.Equal("Analytics", byUnit.GetProperty("secureObject").GetProperty("name").GetString());
        }

        [Fact]
        public async Task ClientsOfTheHubHearEveryChange()
        {
            // Unbounded, so the hub callback never waits, and the test reads messages in the order
            // they came.
            var messages = Channel.CreateUnbounded<JsonElement>();
            await using var hub = new HubConnectionBuilder().WithUrl(_server.BaseUrl + "/dataChangeHub").Build();
            hub.On<JsonElement>("data-changed", message => messages.Writer.TryWrite(message));
            // Started before any change is made so no message is missed.
            await hub.StartAsync();

            var site = await _server.CreateSite("Heard");
            await _server.Send(HttpMethod.Put, $"/api/secureObjects/{site}", new { name = "Heard again" });
            await _server.Send(HttpMethod.Delete, $"/api/secureObjects/{site}");
            await _server.Send(HttpMethod.Post, $"/api/secureObjects/{site}/restore");
            var unit = await _server.CreateUnit(site, 2, "127.0.0.61");

            // Each tuple is (action, entityType, detail id), in the order of the calls above: the
            // site's create, rename, delete and restore as actions 1 to 4 on entity type 1, then
            // the unit's create as action 1 on entity type 2.
            var expected = new[] { (1, 1, site), (2, 1, site), (3, 1, site), (4, 1, site), (1, 2, unit) };
            foreach (var (action, entityType, id) in expected)
            {
                JsonElement message;
                do
                {
                    // Each read waits at most 10 seconds; WaitAsync throws TimeoutException if no
                    // message comes.
                    message = await messages.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));
                }
                while (message.GetProperty("entityType").GetInt32() == 3);
                Assert.Equal(action, message.GetProperty("action").GetInt32());
                Assert.Equal(entityType, message.GetProperty("entityType").GetInt32());
                Assert.Equal(id, message.GetProperty("detail").GetInt32());
            }
        }

        [Fact]
        public async Task SettingsAreWrittenToTheFilesAndTheServerMovesToTheNewPort()
        {
            var newPort = ServerFixture.FreePort();
            var tooShort = new { port = newPort, complexResponseTimeout = 50, removeOldLogs = false, complexAutoReloading = true, complexAutoReloadingTimeoutMinutes = 3 };
            // A response timeout of 50 is rejected with 400, while 400 is accepted below.
            Assert.Equal(HttpStatusCode.BadRequest, (await _server.Send(HttpMethod.Post, "/api/settings/server", tooShort)).StatusCode);

            var update = new { port = newPort, complexResponseTimeout = 400, removeOldLogs = false, complexAutoReloading = true, complexAutoReloadingTimeoutMinutes = 3 };
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, "/api/settings/server", update)).StatusCode);
            // The new port is in host-ext-config.json as soon as the call returns.
            Assert.Equal(newPort, new HostConfigHelper(Path.Combine(_server.Folder, "host-ext-config.json")).GetConfig().Port);
            // BaseUrl rereads the port from the file, so this polls the new port.
            await _server.WaitUntilAnswering();
            var after = await _server.Get("/api/settings/server");
            Assert.Equal(newPort, after.GetProperty("port").GetInt32());
            Assert.Equal(400, after.GetProperty("complexResponseTimeout").GetInt32());
            Assert.Equal(3, after.GetProperty("complexAutoReloadingTimeoutMinutes").GetInt32());

            var wrongCurrent = new { currentPassword = "wrong", newPassword = "changed-password", confirmPassword = "changed-password" };
            Assert.Equal(HttpStatusCode.BadRequest, (await _server.Send(HttpMethod.Post, "/api/settings/password", wrongCurrent)).StatusCode);
            var change = new { currentPassword = ServerFixture.Password, newPassword = "changed-password", confirmPassword = "changed-password" };
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, "/api/settings/password", change)).StatusCode);
            // Once the password is changed, the old password is rejected and the new one is
            // accepted.
            Assert.Equal(HttpStatusCode.BadRequest, (await _server.Send(HttpMethod.Post, "/api/auth", ServerFixture.Password, false)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, "/api/auth", "changed-password", false)).StatusCode);
            var changed = new AppConfigHelper(Path.Combine(_server.Folder, "app-ext-config.json")).GetConfig().Security.AdminPasswordHash;
            // The stored hash is not the plain MD5 of the new password.
            Assert.NotEqual(await new Md5HashHelper().CalculateHashAsync("changed-password"), changed);

            // The restart gate stays closed for five seconds after a restart.
            await Task.Delay(6000);
            // Reset to defaults: the response timeout goes to 500, the admin password hash is left
            // as it is, and the port becomes 5000.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, "/api/settings/server/default")).StatusCode);
            var appConfig = new AppConfigHelper(Path.Combine(_server.Folder, "app-ext-config.json")).GetConfig();
            Assert.Equal(500, appConfig.Hardware.Network.ResponseTimeout);
            Assert.Equal(changed, appConfig.Security.AdminPasswordHash);
            // Polls whatever port the reset wrote to the host config file.
            await _server.WaitUntilAnswering();
            Assert.Equal(5000, (await _server.Get("/api/settings/server")).GetProperty("port").GetInt32());

            var back = new { currentPassword = "changed-password", newPassword = ServerFixture.Password, confirmPassword = ServerFixture.Password };
            // Sets the fixture's password back for tests that sign in with it later.
            Assert.Equal(HttpStatusCode.OK, (await _server.Send(HttpMethod.Post, "/api/settings/password", back)).StatusCode);
        }
    }
}
