using System;

namespace VBECS.CQRS.Domain
{
    /// <summary>
    /// Saves aggregates' new events and rebuilds aggregates from their stored events
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// Saves and publishes the aggregate's new events
        /// </summary>
        /// <typeparam name="T">Type of the aggregate; chooses the event store</typeparam>
        /// <param name="aggregate">The aggregate</param>
        void Save<T>(T aggregate) where T : AggregateRoot;

        /// <summary>
        /// Rebuilds an aggregate from its stored events
        /// </summary>
        /// <typeparam name="T">Type of the aggregate; chooses the event store</typeparam>
        /// <param name="aggregateId">Id of the aggregate</param>
        /// <exception cref="Exception.AggregateNotFoundException">The store holds no events for the aggregate</exception>
        T Get<T>(Guid aggregateId) where T : AggregateRoot;
    }
}
