/*
 * Builds one AutoMapper configuration from every concrete class in the given assembly whose direct
 * base type is Profile. The resulting mapper is registered as a singleton.
 */
using System;
using System.Linq;
using System.Reflection;
using AutoMapper;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddAutomapper(this IServiceCollection services, Assembly assembly)
        {
            var config = new MapperConfiguration(mc =>
            {
                // A profile that derives from Profile through another class is skipped. Each match
                // needs a public parameterless constructor for Activator.CreateInstance.
                assembly.GetTypes()
                   .Where(t => !t.IsAbstract && t.BaseType == typeof(Profile))
                   .ToList()
                   .ForEach(p => mc.AddProfile(Activator.CreateInstance(p) as Profile));
            });

            services.AddSingleton(config.CreateMapper());

            return services;
        }
    }
}
