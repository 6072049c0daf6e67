/*
 * Starts one copy of the server in-process for the test run and gives the tests ways to call it
 * and look at its files and database. The constructor builds a fresh temporary working folder from
 * the test output folder: the settings and logging files, a placeholder index.html, a Production
 * settings file with shorter polling periods, and a host config that names a free port. It then
 * makes that folder the process's current directory, writes the admin password hash, starts the
 * service, polls until it answers, and signs in to keep a bearer token. Send, Get, CreateSite and
 * CreateUnit all go through one shared HttpClient and build each URL from the port in the host
 * config file at call time. The current directory is process-wide state, so tests are not run in
 * parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using DotNet.Helpers;
using ElmeRex.Configuration;
using ElmeRex.Context;
using ElmeRex.Server;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElmeRex.Tests
{
    /// <summary>
    /// Test classes marked [Collection("server")] get this one ServerFixture instance, built once
    /// and disposed after the last of their tests.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// One server for all tests, started as the service starts it, in a new working folder with the
    /// shipped settings files; appsettings.Production.json there shortens the polling periods.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Plain password used to sign in; the constructor stores its MD5 hash as the admin
        /// password hash.
        /// </summary>
        public const string Password = "test-password";
        /// <summary>
        /// Written as appsettings.Production.json after the copy, so it replaces any shipped file
        /// of that name.
        /// </summary>
        public const string TestSettings = "{\"BspComplexMonitoring\":{\"PeriodMs\":300},\"PiranComplexMonitoring\":{\"PeriodMs\":300}," +
            "\"HardwareStates\":{\"MergeStateCount\":1,\"SaveLastStatesCount\":5},\"PiranComplexControllerParamsService\":{\"PeriodMs\":500}}";

        /// <summary>
        /// Shared by all requests, including the polling in WaitUntilAnswering.
        /// </summary>
        private readonly HttpClient _http = new HttpClient();
        private readonly KestrelHostService _service;

        public ServerFixture()
        {
            Folder = Directory.CreateTempSubdirectory("elmerex-").FullName;
            var output = AppContext.BaseDirectory;
            CopySettingsFiles(Folder);
            Directory.CreateDirectory(Path.Combine(Folder, "wwwroot"));
            // File.Copy throws if the output has no wwwroot/index.html; this is the page served
            // for unknown paths.
            File.Copy(Path.Combine(output, "wwwroot", "index.html"), Path.Combine(Folder, "wwwroot", "index.html"));
            File.WriteAllText(Path.Combine(Folder, "appsettings.Production.json"), TestSettings);
            // Doubled braces are literal braces, so a free port of 51234 gives {"Port":51234}.
            File.WriteAllText(Path.Combine(Folder, "host-ext-config.json"), $"{{\"Port\":{FreePort()}}}");
            // The relative file names used below and by the service resolve against this folder.
            Directory.SetCurrentDirectory(Folder);

            var appConfig = new AppConfigHelper("app-ext-config.json");
            appConfig.EnsureCreated();
            // .Result blocks because a constructor cannot await.
            appConfig.PrepareChange().SetAdminPasswordHash(new Md5HashHelper().CalculateHashAsync(Password).Result).Save();

            _service = new KestrelHostService("app-ext-config.json", "host-ext-config.json");
            _service.Start();
            // Blocks until the server answers, or throws TimeoutException once Eventually gives
            // up.
            WaitUntilAnswering().Wait();
            // The body is the bare password, sent as a JSON string; it is sent without a token
            // because none exists yet.
            var auth = Send(HttpMethod.Post, "/api/auth", Password, false).Result;
            Token = JsonDocument.Parse(auth.Content.ReadAsStringAsync().Result).RootElement.GetProperty("accessToken").GetString();
        }

        public string Folder { get; }

        /// <summary>
        /// Static so a test can fill a second folder without starting this fixture's server;
        /// File.Copy throws if a target file already exists.
        /// </summary>
        public static void CopySettingsFiles(string folder)
        {
            var output = AppContext.BaseDirectory;
            foreach (var file in Directory.GetFiles(output, "appsettings*.json").Concat(Directory.GetFiles(output, "nlog.*.config")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        public string Token { get; }

        /// <summary>
        /// The services of the host that the service runs now.
        /// </summary>
        public IServiceProvider Services => ((IHost)typeof(KestrelHostService)
            .GetField("_host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service)).Services;

        /// <summary>
        /// Read from host-ext-config.json on each call, so the tests follow a port change.
        /// </summary>
        public string BaseUrl => $"http://127.0.0.1:{new HostConfigHelper(Path.Combine(Folder, "host-ext-config.json")).GetConfig().Port}";

        /// <summary>
        /// Binding port 0 makes the OS choose a free port; the listener is stopped so the server
        /// can bind that port next.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Opens the SQLite file the server uses in the working folder; the caller disposes the
        /// context.
        /// </summary>
        public ElmeRexContext NewContext()
        {
            return new ElmeRexContext(new DbContextOptionsBuilder()
                .UseSqlite($"Data Source={Path.Combine(Folder, "database.db")}").Options);
        }

        /// <summary>
        /// The body is serialized with its runtime type, so anonymous objects send their
        /// properties, and an int, bool or string is sent as a bare JSON value.
        /// </summary>
        public Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null, bool signedIn = true)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path);
            if (body != null)
                request.Content = JsonContent.Create(body, body.GetType());
            if (signedIn)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            return _http.SendAsync(request);
        }

        /// <summary>
        /// Fails the test unless the status is 200, then returns the parsed JSON root.
        /// </summary>
        public async Task<JsonElement> Get(string path)
        {
            var response = await Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// Creates a site and returns its id.
        /// </summary>
        public async Task<int> CreateSite(string name)
        {
            var response = await Send(HttpMethod.Post, "/api/secureObjects", new { name });
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("id").GetInt32();
        }

        /// <summary>
        /// Creates a unit (type 1 Piran, 2 Bsp) and returns its id.
        /// </summary>
        public async Task<int> CreateUnit(int siteId, int type, string cameraIp, string controllerIp = null)
        {
            var response = await Send(HttpMethod.Post, "/api/videoComplexes",
                new { secureObjectId = siteId, name = "unit " + cameraIp, cameraIp, controllerIp, videoComplexType = type });
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("id").GetInt32();
        }

        /// <summary>
        /// Tries the condition up to 100 times with 200 ms between tries, about 20 seconds plus the
        /// time of each call, and returns at the first true.
        /// </summary>
        public static async Task Eventually(Func<Task<bool>> condition, string what)
        {
            for (var i = 0; i < 100; i++)
            {
                if (await condition())
                    return;
                await Task.Delay(200);
            }
            throw new TimeoutException("Still not: " + what);
        }

        public Task WaitUntilAnswering() =>
            Eventually(async () =>
            {
                try
                {
                    // The types endpoint needs no token, so any success status means the server is
                    // up.
                    return (await _http.GetAsync(BaseUrl + "/api/videoComplexes/types")).IsSuccessStatusCode;
                }
                catch (HttpRequestException)
                {
                    // A refused connection while the server is still starting counts as not
                    // answering yet.
                    return false;
                }
            }, "the server answers on " + BaseUrl);

        /// <summary>
        /// Runs once, after the last test in the collection.
        /// </summary>
        public void Dispose()
        {
            _service.Stop();
        }
    }
}
