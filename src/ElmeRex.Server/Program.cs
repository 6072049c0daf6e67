/*
 * Entry point that runs KestrelHostService as a Windows service through Topshelf. It ties the
 * service's Start and Stop to the service lifecycle and has the service restarted after a crash.
 */
using System;
using Topshelf;
using ElmeRex.Server.Utils;
using NLog.Web;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using ElmeRex.BackgroundServices;
using ElmeRex.EventBus;
using JKang.EventBus;
using ElmeRex.Configuration;

namespace ElmeRex.Server
{
    public class Program
    {
        private const string appExternalConfigPath = "app-ext-config.json";
        private const string hostExternalConfigPath = "host-ext-config.json";

        public static void Main()
        {
            HostFactory.Run(opts =>
            {
                // Topshelf constructs one instance, calls Start when the service starts and Stop
                // when it stops, and both return true to report success.
                opts.Service<KestrelHostService>(s =>
                {
                    s.ConstructUsing(_ => new KestrelHostService(appExternalConfigPath, hostExternalConfigPath));
                    s.WhenStarted(x => x.Start());
                    s.WhenStopped(x => x.Stop());
                });
                opts.RunAsLocalSystem();
                opts.SetDescription("PiranOS сервис мониторинга видеокомплексов");
                opts.SetServiceName("PiranOS");
                opts.SetDisplayName("PiranOS");
                opts.StartAutomatically();
                // Restarts after 10 seconds on a crash only. This covers the process ending
                // through Environment.Exit(1) when the host loop fails.
                opts.EnableServiceRecovery(rc =>
                {
                    rc.RestartService(TimeSpan.FromSeconds(10));
                    rc.OnCrashOnly();
                });
                // Exceptions Topshelf reports are only written to the console and are not
                // rethrown.
                opts.OnException(ex =>
                {
                    Console.WriteLine(ex);
                });
            });

            // Reset after Topshelf returns so the process exit code is zero; only a failed host
            // loop exits with 1, before this.
            Environment.ExitCode = 0;
        }
    }
}
