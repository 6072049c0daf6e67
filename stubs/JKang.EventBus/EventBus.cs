// Stand-in for the JKang.EventBus library, which NuGet does not serve here. Written from this
// project's callers: handlers are subscribed while the services are registered, and a publish runs
// every handler subscribed to the event's type, each in a fresh DI scope, one after another in
// subscription order.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace JKang.EventBus
{
    /// <summary>
    /// AddInMemoryEventBus fills one handler-type dictionary through the caller's subscribe action
    /// and registers it as a singleton. The IEventPublisher singleton shares that same dictionary
    /// and resolves each handler type from a new scope at publish time.
    /// </summary>
    public interface IEventHandler<TEvent>
    {
        Task HandleEventAsync(TEvent @event);
    }

    public interface IEventPublisher
    {
        Task PublishEventAsync<TEvent>(TEvent @event);
    }

    public interface IEventBusSubscriber
    {
        IEventBusSubscriber Subscribe<TEvent, THandler>() where THandler : IEventHandler<TEvent>;
    }

    public class EventBusBuilder
    {
        public EventBusBuilder(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public EventBusBuilder AddInMemoryEventBus(Action<IEventBusSubscriber> subscribe)
        {
            var subscriber = new InMemoryEventBus();
            subscribe(subscriber);
            Services.AddSingleton(subscriber);
            Services.AddSingleton<IEventPublisher>(sp => new InMemoryEventPublisher(
                subscriber, sp.GetRequiredService<IServiceScopeFactory>()));
            return this;
        }
    }

    public static class EventBusServiceCollectionExtensions
    {
        public static IServiceCollection AddEventBus(this IServiceCollection services, Action<EventBusBuilder> configure)
        {
            configure(new EventBusBuilder(services));
            return services;
        }
    }

    internal class InMemoryEventBus : IEventBusSubscriber
    {
        private readonly Dictionary<Type, List<Type>> _handlerTypes = new Dictionary<Type, List<Type>>();

        public IEventBusSubscriber Subscribe<TEvent, THandler>() where THandler : IEventHandler<TEvent>
        {
            if (!_handlerTypes.TryGetValue(typeof(TEvent), out var handlers))
            {
                handlers = new List<Type>();
                _handlerTypes.Add(typeof(TEvent), handlers);
            }
            handlers.Add(typeof(THandler));
            return this;
        }

        public IReadOnlyList<Type> GetHandlerTypes(Type eventType)
        {
            return _handlerTypes.TryGetValue(eventType, out var handlers) ? handlers : Array.Empty<Type>();
        }
    }

    internal class InMemoryEventPublisher : IEventPublisher
    {
        private readonly InMemoryEventBus _bus;
        private readonly IServiceScopeFactory _scopeFactory;

        public InMemoryEventPublisher(InMemoryEventBus bus, IServiceScopeFactory scopeFactory)
        {
            _bus = bus;
            _scopeFactory = scopeFactory;
        }

        public async Task PublishEventAsync<TEvent>(TEvent @event)
        {
            foreach (var handlerType in _bus.GetHandlerTypes(typeof(TEvent)))
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var handler = (IEventHandler<TEvent>)scope.ServiceProvider.GetRequiredService(handlerType);
                    await handler.HandleEventAsync(@event);
                }
            }
        }
    }
}
