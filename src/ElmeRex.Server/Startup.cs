/*
 * Startup class used by each web host to register the application's services and build the request
 * pipeline. ConfigureServices adds typed options, JWT auth, the SQLite context, controllers from
 * another assembly, SignalR, the in-process event bus and the hardware drivers. Configure first
 * migrates the database, then adds development-only CORS, a no-cache header, routing, auth and
 * endpoints. Both run again every time a restart rebuilds the host.
 */
using System.Net.Cache;
using System.Text.Json;
using System.Text.Json.Serialization;
using AspNet.Helpers;
using DotNet.Helpers;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using ElmeRex.BackgroundServices;
using ElmeRex.Configuration;
using ElmeRex.Context;
using ElmeRex.EventBus;
using ElmeRex.Hardware;
using ElmeRex.Server.Utils;
using ElmeRex.States;
using ElmeRex.Web.API;

namespace ElmeRex.Server
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        private IConfiguration Configuration { get; set; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddTypedConfiguration(Configuration);
            services.AddAuthenticationAndAuthorization(Configuration);
            // AddDbContext registers the context as scoped, so each request and each
            // background-service scope gets its own instance.
            services.AddDbContext<ElmeRexContext>(ConfigureDbContext);
            // The controllers live in the assembly marked by WebApiAssemblyMarker and are added as
            // an application part so routing finds them.
            services.AddControllers().AddApplicationPart(typeof(WebApiAssemblyMarker).Assembly);
            services.AddSignalR();
            // Handlers are scanned from the EventBus assembly. This registration also provides the
            // IEventPublisher that the background services resolve.
            services.AddInMemoryEventBusAndHandlers(typeof(EventBusAssemblyMarker).Assembly);
            services.AddAutomapper(typeof(WebApiAssemblyMarker).Assembly);

            // The current states must outlive a request, so the stores are shared by the whole host.
            services.AddSingleton<IPiranStateStore, PiranStateStore>();
            services.AddSingleton<IBspStateStore, BspStateStore>();

            // The drivers are transient, so every consumer, including each background service,
            // gets its own instance.
            services.AddTransient<IBspComplexDriver, BspComplexDriver>();
            services.AddTransient<IBspComplexStateDriver, BspComplexStateDriver>();
            services.AddTransient<IPiranComplexDriver, PiranComplexDriver>();
            services.AddTransient<IPiranComplexStateDriver, PiranComplexStateDriver>();
            services.AddTransient<IPingStateDriver, PingStateDriver>();

            services.AddTransient<AuthService>();
            services.AddTransient<Md5HashHelper>();
            services.AddTransient<PasswordHashHelper>();
            services.AddTransient<ServerRestartSender>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Pending migrations are applied in a temporary scope that is disposed right after, so
            // that context is never reused. A failed migration throws here and stops this host
            // from starting.
            using (var scope = app.ApplicationServices.GetService<IServiceScopeFactory>().CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<ElmeRexContext>();
                db.Database.Migrate();
            }

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                // Only in development may the front end on localhost:9000 call the API with
                // credentials. Other environments add no CORS policy.
                app.UseCors(builder =>
                    builder.WithOrigins("http://localhost:9000")
                           .AllowAnyHeader()
                           .WithMethods("GET", "POST", "PUT", "DELETE")
                           .AllowCredentials()
                );
            }

            // Подавление кеширования для всех запросов
            app.Use((context, next) =>
            {
                context.Response.Headers["Cache-Control"] = "no-cache";
                return next.Invoke();
            });

            // Authentication and authorization sit between UseRouting and UseEndpoints so they see
            // the selected endpoint and its metadata.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();

                endpoints.MapHub<SignalR.Hubs.DataChangeHub>("/dataChangeHub");

                // Any path not matched by a controller or the hub receives index.html, so
                // client-side routes load the single-page app.
                endpoints.MapFallbackToFile("index.html");
            });

            app.UseStaticFiles();
        }

        /// <summary>
        /// Connection string comes from the "ElmeRexContext" entry in configuration.
        /// </summary>
        private void ConfigureDbContext(DbContextOptionsBuilder opts)
        {
            opts.UseSqlite(this.Configuration.GetConnectionString("ElmeRexContext"));
        }
    }
}
