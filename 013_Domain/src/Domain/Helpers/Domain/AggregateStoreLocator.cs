using System;

using VBECS.CQRS.Domain;
using VBECS.CQRS.Domain.LegacyStore;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Helpers.Domain
{
    internal class AggregateStoreLocator : IAggregateStoreLocator
    {
        public IEventStore GetEventStore<T>() where T : AggregateRoot
        {
            throw new NotImplementedException();
        }
    }
}
