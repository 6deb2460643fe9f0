using System;
using System.Linq;
using VBECS.CQRS.Domain.Exception;
using VBECS.CQRS.Domain.Factories;
using VBECS.CQRS.Domain.LegacyStore;
using VBECS.CQRS.Events;

namespace VBECS.CQRS.Domain
{
    /// <summary>
    /// Repository that keeps each aggregate type in its own event store
    /// and publishes every saved event
    /// </summary>
    public class Repository : IRepository
    {
        private readonly IAggregateStoreLocator _storeLocator;
        private readonly IEventPublisher _publisher;
        private readonly IAggregateFactory _factory;

        /// <summary>
        /// Creates the repository
        /// </summary>
        /// <param name="storeLocator">Finds the event store of each aggregate type</param>
        /// <param name="publisher">Receives every saved event</param>
        /// <param name="factory">Creates the empty aggregates to rebuild</param>
        public Repository(IAggregateStoreLocator storeLocator, IEventPublisher publisher, IAggregateFactory factory)
        {
            if (storeLocator == null)
            {
                throw new ArgumentNullException(nameof(storeLocator));
            }
            if (publisher == null)
            {
                throw new ArgumentNullException(nameof(publisher));
            }
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            _storeLocator = storeLocator;
            _publisher = publisher;
            _factory = factory;
        }

        /// <summary>
        /// Saves each new event of the aggregate in order, publishing it right after it is saved
        /// (as its runtime type), then marks the events committed
        /// </summary>
        /// <typeparam name="T">Type of the aggregate; chooses the event store</typeparam>
        /// <param name="aggregate">The aggregate</param>
        public void Save<T>(T aggregate) where T : AggregateRoot
        {
            if (aggregate == null)
            {
                throw new ArgumentNullException(nameof(aggregate));
            }

            var changes = aggregate.GetUncommittedChanges();
            if (changes.Length == 0)
            {
                return;
            }

            var store = _storeLocator.GetEventStore<T>();
            foreach (var @event in changes)
            {
                store.Save(@event);
                Publish(@event);
            }

            aggregate.MarkChangesAsCommitted();
        }

        /// <summary>
        /// Rebuilds an aggregate from all its stored events
        /// </summary>
        /// <typeparam name="T">Type of the aggregate; chooses the event store</typeparam>
        /// <param name="aggregateId">Id of the aggregate</param>
        /// <exception cref="AggregateNotFoundException">The store holds no events for the aggregate</exception>
        public T Get<T>(Guid aggregateId) where T : AggregateRoot
        {
            var events = _storeLocator.GetEventStore<T>().Get(aggregateId, -1);
            var history = events == null ? new IEvent[0] : events.ToArray();
            if (history.Length == 0)
            {
                throw new AggregateNotFoundException(typeof(T), aggregateId);
            }

            var aggregate = _factory.CreateAggregate<T>();
            aggregate.LoadFromHistory(history);
            return aggregate;
        }

        // Calls Publish<TEvent> with the event's runtime type, so handlers testing typeof(T) see the
        // concrete event. A delegate (not MethodInfo.Invoke) lets handler exceptions through unwrapped.
        private void Publish(IEvent @event)
        {
            var method = typeof(Repository)
                .GetMethod(nameof(PublishAs), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .MakeGenericMethod(@event.GetType());
            var publish = (Action<IEventPublisher, IEvent>)Delegate.CreateDelegate(typeof(Action<IEventPublisher, IEvent>), method);
            publish(_publisher, @event);
        }

        private static void PublishAs<TEvent>(IEventPublisher publisher, IEvent @event) where TEvent : IEvent
        {
            publisher.Publish((TEvent)@event);
        }
    }
}
