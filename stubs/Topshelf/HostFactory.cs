// Stand-in for the Topshelf Windows service host, which NuGet does not serve here. Written from
// this project's Program.Main: with no argument, or "run", it builds the service, starts it, waits
// for Ctrl+C or SIGTERM, stops it and returns. The service verbs install, uninstall, start and stop
// need the Windows service manager, which this machine has not: they print one line and do nothing.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Topshelf
{
    /// <summary>
    /// Run lets the caller fill a HostConfigurator, and Service&lt;T&gt; stores the runner.
    /// RunInConsole builds the instance, starts it, blocks until SIGINT or SIGTERM, then stops it
    /// and hands failures to OnException.
    /// </summary>
    public class HostSettings
    {
        public string ServiceName { get; set; }
    }

    public static class HostFactory
    {
        public static void Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);

            var verb = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault() ?? "run";
            switch (verb)
            {
                case "run":
                    host.RunInConsole();
                    break;
                case "install":
                case "uninstall":
                case "start":
                case "stop":
                    Console.WriteLine($"{verb} {host.Settings.ServiceName}: Windows services are not available on this machine (Topshelf stand-in); nothing was done");
                    break;
                default:
                    Console.WriteLine($"Unknown command: {verb}");
                    break;
            }
        }
    }

    public class HostConfigurator
    {
        private Action<Exception> _onException = _ => { };
        private IServiceRunner _service;

        internal HostSettings Settings { get; } = new HostSettings();

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            _service = service;
        }

        public void SetServiceName(string name) => Settings.ServiceName = name;

        /// <summary>
        /// The display name, description, account, start mode and recovery settings are accepted
        /// and dropped here, whereas Topshelf keeps them for the installed Windows service.
        /// </summary>
        public void SetDisplayName(string name) { }

        public void SetDescription(string description) { }

        public void RunAsLocalSystem() { }

        public void StartAutomatically() { }

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) => configure(new ServiceRecoveryConfigurator());

        public void OnException(Action<Exception> callback) => _onException = callback;

        internal void RunInConsole()
        {
            using var stopRequested = new ManualResetEventSlim();
            Action<PosixSignalContext> onSignal = context =>
            {
                context.Cancel = true;
                stopRequested.Set();
            };
            using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
            using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);

            try
            {
                _service.Start(Settings);
                stopRequested.Wait();
                _service.Stop();
            }
            catch (Exception ex)
            {
                _onException(ex);
            }
        }
    }

    internal interface IServiceRunner
    {
        void Start(HostSettings settings);
        void Stop();
    }

    public class ServiceConfigurator<T> : IServiceRunner where T : class
    {
        private Func<HostSettings, T> _factory;
        private Func<T, bool> _start;
        private Func<T, bool> _stop;
        private T _instance;

        public void ConstructUsing(Func<HostSettings, T> factory) => _factory = factory;

        public void WhenStarted(Func<T, bool> start) => _start = start;

        public void WhenStopped(Func<T, bool> stop) => _stop = stop;

        void IServiceRunner.Start(HostSettings settings)
        {
            _instance = _factory(settings);
            if (!_start(_instance))
            {
                throw new InvalidOperationException("The service did not start");
            }
        }

        void IServiceRunner.Stop() => _stop(_instance);
    }

    public class ServiceRecoveryConfigurator
    {
        public void RestartService(TimeSpan delay) { }

        public void OnCrashOnly() { }
    }
}
