/*
 * Extension methods that fill the web host's service container. They bind typed options from
 * configuration sections, register four hosted background services that are each built inside
 * their own scope, and add JWT bearer authentication keyed by a shared secret.
 * AddBackgroundServices is called by the host builder in KestrelHostService, and the other two are
 * called from Startup. The option registrations supply the plain option objects that the
 * background service factories resolve.
 */
using System.Net.Cache;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using AspNet.Helpers;
using JKang.EventBus;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using ElmeRex.BackgroundServices;
using ElmeRex.Configuration;
using ElmeRex.Context;
using ElmeRex.EventBus;
using ElmeRex.Hardware;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Сервисы
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Each block binds one options class to a configuration section and also registers the
        /// bare class as transient, so constructors can depend on it without IOptions.
        /// IOptions&lt;T&gt;.Value is built once per container, so a file reloaded at runtime
        /// reaches these objects only after the host is rebuilt. A missing section leaves the class
        /// at its defaults.
        /// </summary>
        public static IServiceCollection AddTypedConfiguration(this IServiceCollection services, IConfiguration config)
        {
            services
                .Configure<HardwareNetworkOptions>(config.GetSection("Hardware:Network"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<HardwareNetworkOptions>>().Value);

            services
                .Configure<PiranComplexDriverOptions>(config.GetSection("Hardware:PiranComplexDriver"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<PiranComplexDriverOptions>>().Value);

            services
                .Configure<PiranComplexStateDriverOptions>(config.GetSection("Hardware:PiranComplexStateDriver"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<PiranComplexStateDriverOptions>>().Value);

            services
                .Configure<BspComplexStateServiceOptions>(config.GetSection("BspComplexMonitoring"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<BspComplexStateServiceOptions>>().Value);

            services
                .Configure<PiranComplexStateServiceOptions>(config.GetSection("PiranComplexMonitoring"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<PiranComplexStateServiceOptions>>().Value);

            services
                .Configure<EventHandlerOptions>(config.GetSection("HardwareStates"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<EventHandlerOptions>>().Value);

            services
                .Configure<PiranComplexControllerParamsServiceOptions>(config.GetSection("PiranComplexControllerParamsService"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<PiranComplexControllerParamsServiceOptions>>().Value);

            services
                .Configure<CleanUpDbServiceOptions>(config.GetSection("CleanUpDbService"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<CleanUpDbServiceOptions>>().Value);

            // Binds the same "AuthService" section whose Secret key
            // AddAuthenticationAndAuthorization reads directly.
            services.Configure<AuthServiceOptions>(config.GetSection("AuthService"))
                .AddTransient(sp => sp.GetRequiredService<IOptions<AuthServiceOptions>>().Value);

            return services;
        }

        /// <summary>
        /// Hosted services start in registration order, so the two state monitors start before the
        /// controller-parameter service and the database clean-up.
        /// </summary>
        public static IServiceCollection AddBackgroundServices(this IServiceCollection services)
        {
            // Every background service gets its own scope that is never disposed. Its
            // ElmeRexContext lives as long as the hosted service, so the services never share a
            // context with each other or with requests.
            services.AddHostedService(sp =>
            {
                var scope = sp.CreateScope();
                var scopedSp = scope.ServiceProvider;

                // Loggers come from GetService and can be null if logging is absent. Every other
                // dependency uses GetRequiredService and throws when the service is built if it is
                // not registered.
                return new BspComplexStateService(
                    scopedSp.GetRequiredService<BspComplexStateServiceOptions>(),
                    scopedSp.GetRequiredService<ElmeRexContext>(),
                    scopedSp.GetRequiredService<IBspComplexStateDriver>(),
                    scopedSp.GetRequiredService<IEventPublisher>(),
                    scopedSp.GetService<ILogger<BspComplexStateService>>()
                );
            });
            services.AddHostedService(sp =>
            {
                var scope = sp.CreateScope();
                var scopedSp = scope.ServiceProvider;

                // This service also gets a ping driver. The drivers are registered as transient,
                // so no two services share a driver instance.
                return new PiranComplexStateService(
                    scopedSp.GetRequiredService<PiranComplexStateServiceOptions>(),
                    scopedSp.GetRequiredService<IPiranComplexStateDriver>(),
                    scopedSp.GetRequiredService<IPingStateDriver>(),
                    scopedSp.GetRequiredService<ElmeRexContext>(),
                    scopedSp.GetService<ILogger<PiranComplexStateService>>(),
                    scopedSp.GetRequiredService<IEventPublisher>()
                );
            });

            services.AddHostedService(sp =>
            {
                var scope = sp.CreateScope();
                var scopedSp = scope.ServiceProvider;

                // Its options object comes from AddTypedConfiguration. Both registrations go into
                // the same container, one from the host builder and one from Startup.
                return new PiranComplexControllerParamsService(
                    scopedSp.GetService<ILogger<PiranComplexControllerParamsService>>(),
                    scopedSp.GetRequiredService<ElmeRexContext>(),
                    scopedSp.GetRequiredService<IPiranComplexDriver>(),
                    scopedSp.GetRequiredService<IEventPublisher>(),
                    scopedSp.GetRequiredService<PiranComplexControllerParamsServiceOptions>()
                );
            });

            services.AddHostedService(sp =>
            {
                var scope = sp.CreateScope();
                var scopedSp = scope.ServiceProvider;

                // The clean-up gets its own context, so the entities it tracks stay apart from
                // those in the other services' contexts.
                return new CleanUpDbService(
                    scopedSp.GetService<ILogger<CleanUpDbService>>(),
                    scopedSp.GetRequiredService<ElmeRexContext>(),
                    scopedSp.GetRequiredService<CleanUpDbServiceOptions>()
                );
            });

            return services;
        }

        /// <summary>
        /// Конфигурирование аутентификации и авторизации
        /// </summary>
        public static IServiceCollection AddAuthenticationAndAuthorization(this IServiceCollection services, IConfiguration config)
        {
            // The secret is read as a raw string and turned into ASCII bytes. If the key is
            // absent, GetValue yields null and GetBytes throws, which faults the host loop and
            // exits the process with code 1.
            var key = Encoding.ASCII.GetBytes(config.GetValue<string>("AuthService:Secret"));
            services.AddAuthentication(x =>
                {
                    // Both defaults point at JWT bearer, so protected endpoints authenticate and
                    // challenge with it without naming a scheme.
                    x.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                    x.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
                }).AddJwtBearer(x =>
                {
                    x.RequireHttpsMetadata = false;
                    // Keeps the raw token in the authentication properties after it is validated.
                    x.SaveToken = true;
                    // Of issuer, audience and signing key, only the signature against the shared
                    // key is checked. Lifetime validation keeps its default.
                    x.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = new SymmetricSecurityKey(key),
                        ValidateIssuer = false,
                        ValidateAudience = false
                    };
                });

            return services;
        }
    }
}
