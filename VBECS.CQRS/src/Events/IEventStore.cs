using System;
using System.Collections.Generic;

namespace VBECS.CQRS.Events
{
    /// <summary>
    /// Stores the events of one kind of aggregate and reads them back
    /// </summary>
    public interface IEventStore
    {
        /// <summary>
        /// Stores one event
        /// </summary>
        /// <param name="event">The event</param>
        void Save(IEvent @event);

        /// <summary>
        /// Reads the events of one aggregate, oldest first; empty when the aggregate does not exist
        /// </summary>
        /// <param name="aggregateId">Id of the aggregate</param>
        /// <param name="fromVersion">First version wanted; -1 for all</param>
        IEnumerable<IEvent> Get(Guid aggregateId, int fromVersion);
    }
}
