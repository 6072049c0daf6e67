/*
 * Registers an in-memory event bus. By reflection over the given assembly, it subscribes each
 * concrete event handler class to every event type it handles and adds that class to the container
 * as a scoped service.
 */
using System.Linq;
using System.Reflection;
using JKang.EventBus;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
	public static class ServiceCollectionExtensions
	{
		public static IServiceCollection AddInMemoryEventBusAndHandlers(
			this IServiceCollection services, Assembly assembly)
		{
			return services.AddEventBus(builder =>
			{
				builder.AddInMemoryEventBus(subscriber =>
				{
					// Keeps concrete classes whose generic base type or any implemented interface
					// is a closed form of IEventHandler<>.
					assembly.GetTypes()
						.Where(t => !t.IsAbstract && !t.IsInterface && t.BaseType != null
							&& ((t.BaseType.IsGenericType && typeof(IEventHandler<>).IsAssignableFrom(
									t.BaseType.GetGenericTypeDefinition()))
								|| t.GetInterfaces().Any(@interface =>
									@interface.IsGenericType && typeof(IEventHandler<>).IsAssignableFrom(
										@interface.GetGenericTypeDefinition()))))
						.ToList()
						.ForEach(handlerType =>
						{
							// A class implementing several IEventHandler<T> is subscribed once per
							// T. DataChangedEventsHandler, for example, gets ten subscriptions but
							// one scoped registration.
							handlerType.GetInterfaces()
								.Where(i => i.IsGenericType
									&& typeof(IEventHandler<>).IsAssignableFrom(i.GetGenericTypeDefinition()))
								.Select(i => i.GetGenericArguments().First())
								.ToList()
								.ForEach(eventType =>
								{
									// Subscribe is generic in the event and handler types, so it
									// is closed over both types at runtime and invoked with no
									// arguments.
									typeof(IEventBusSubscriber).GetMethod(nameof(IEventBusSubscriber.Subscribe))
										.MakeGenericMethod(eventType, handlerType)
										.Invoke(subscriber, new object[0]);
								});

							services.AddScoped(handlerType);
						});
				});
			});
		}
	}
}
