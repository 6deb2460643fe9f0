using VBECS.CQRS.Events;

namespace VBECS.CQRS.Domain.LegacyStore
{
    /// <summary>
    /// Finds the event store of each kind of aggregate
    /// </summary>
    public interface IAggregateStoreLocator
    {
        /// <summary>
        /// Returns the event store of an aggregate type
        /// </summary>
        /// <typeparam name="T">Type of the aggregate</typeparam>
        IEventStore GetEventStore<T>() where T : AggregateRoot;
    }
}
