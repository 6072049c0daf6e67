/*
 * Runs the web host inside a restartable loop for a Windows service. Start launches a background
 * task that repeatedly builds and runs a host from the JSON files and the external config helpers.
 * Stop cancels that loop and stops the current host. A restart request stops only the current
 * host, so the loop rebuilds it with fresh configuration and a possibly new port. The _host field
 * is shared by the loop, Stop and the restart callback, and each of them acts on whichever host is
 * current at that moment.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Web;
using ElmeRex.BackgroundServices;
using ElmeRex.Configuration;
using ElmeRex.EventBus;
using ElmeRex.Server.Utils;

namespace ElmeRex.Server
{
    public class KestrelHostService
    {
        private CancellationTokenSource _hostLoopCancellation;
        private Task _hostLoopTask;

        private string _appExternalConfigPath;

        private AppConfigHelper _appExternalConfig;
        private HostConfigHelper _hostExternalConfig;

        private IHost _host;
        private ServerRestartReceiver _serverRestartReceiver;
        /// <summary>
        /// The semaphore stays held for these 5000 ms after a stop, so restart requests that arrive
        /// during that time are dropped.
        /// </summary>
        private const int restartDelayMs = 5000;

        public KestrelHostService(string appExternalConfigPath, string hostExternalConfigPath)
        {
            _appExternalConfigPath = appExternalConfigPath;

            _appExternalConfig = new AppConfigHelper(appExternalConfigPath);
            _hostExternalConfig = new HostConfigHelper(hostExternalConfigPath);

            // Registered once per service instance, so the same callback serves every host the
            // loop builds.
            _serverRestartReceiver = ConfigureHostRestart();
        }

        public bool Start()
        {
            // Runs before the first host is built, because the builder loads the external app file
            // with optional false and building fails with FileNotFoundException if the file is
            // missing.
            EnsureConfigFilesCreated();

            _hostLoopCancellation = new CancellationTokenSource();
            var hostLoopToken = _hostLoopCancellation.Token;

            // Each pass builds a fresh host and blocks in Run until it stops; a restart request
            // stops the current host, and the loop then builds a new one with reread
            // configuration. Only cancellation ends the loop; a host that fails to build or run
            // ends the process as a crash, which the service recovery restarts.
            _hostLoopTask = Task.Run(() =>
            {
                while (!hostLoopToken.IsCancellationRequested)
                {
                    _host = CreateHostBuilder().Build();
                    _host.Run();
                }
            }, hostLoopToken).ContinueWith(task =>
            {
                // An exception from building or running any host ends up here. Exit code 1 makes
                // the process end as a crash.
                Console.WriteLine(task.Exception);
                Environment.Exit(1);
            }, TaskContinuationOptions.OnlyOnFaulted);

            return true;
        }

        public bool Stop()
        {
            // The token is cancelled first, so when Run returns the loop sees it and builds no new
            // host.
            _hostLoopCancellation.Cancel();
            _host.StopAsync().GetAwaiter().GetResult();

            return true;
        }

        private ServerRestartReceiver ConfigureHostRestart()
        {
            var receiver = new ServerRestartReceiver();
            // The callback stops the current host. Its Run call then returns, and the loop builds
            // a new host.
            receiver.OnRestartRequest(async () =>
            {
                if (restartSemaphore.CurrentCount == 0) // если уже кто-то запустил рестарт, этот поток должен просто выйти
                {
                    return;
                }

                await restartSemaphore.WaitAsync(); // резервируем выполнение (только один поток возьмет в резерв)
                await _host.StopAsync(); // останавливаем сервер
                await Task.Delay(restartDelayMs);
                restartSemaphore.Release(); // позволяем еще раз запустить рестарт
            });

            return receiver;
        }

        private void EnsureConfigFilesCreated()
        {
            _appExternalConfig.EnsureCreated();
            _hostExternalConfig.EnsureCreated();
        }

        /// <summary>
        /// Static with capacity 1, so every instance shares this gate and restarts happen one at a
        /// time.
        /// </summary>
        private static SemaphoreSlim restartSemaphore = new SemaphoreSlim(1, 1);

        private IHostBuilder CreateHostBuilder()
        {
            return Host.CreateDefaultBuilder()
                .ConfigureAppConfiguration((hostingContext, config) =>
                {
                    // Later sources override earlier keys, so the external app file wins over both
                    // appsettings files. All three files are required and are reloaded when they
                    // change.
                    config.AddJsonFile("appsettings.json", false, true);
                    config.AddJsonFile(
                        $"appsettings.{hostingContext.HostingEnvironment.EnvironmentName}.json",
                        optional: false,
                        reloadOnChange: true
                    );

                    config.AddJsonFile(
                        _appExternalConfigPath,
                        optional: false,
                        reloadOnChange: true
                    );
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                    webBuilder.ConfigureKestrel(opts =>
                    {
                        // Read inside the Kestrel callback on every build, so a restart picks up a
                        // port changed in the host config.
                        var port = _hostExternalConfig.GetConfig().Port;
                        opts.ListenAnyIP(port);
                    });
                })
                .ConfigureServices(services => services
                    .AddBackgroundServices()
                    .AddSingleton(_appExternalConfig)
                    .AddSingleton(_hostExternalConfig))
                .ConfigureLogging((hostingContext, builder) =>
                {
                    // The NLog file is chosen by environment name, for example
                    // nlog.Development.config in Development.
                    builder.AddNLog($"nlog.{hostingContext.HostingEnvironment.EnvironmentName}.config");
                })
                .UseNLog();
        }
    }
}
