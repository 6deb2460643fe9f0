using System;
using Unity;

using VBECS.CQRS.Domain;
using VBECS.CQRS.Domain.LegacyStore;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Helpers.Domain
{
    internal class AggregateStoreLocator : IAggregateStoreLocator
    {
        private readonly IUnityContainer _container;

        public AggregateStoreLocator(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The event store the trans factory registered under the aggregate type's name
        /// </summary>
        public IEventStore GetEventStore<T>() where T : AggregateRoot
        {
            // Keyed by the simple type name, so same-named aggregates in different namespaces
            // share one store; with no registration under that name, Resolve throws.
            return _container.Resolve<IEventStore>(typeof(T).Name);
        }
    }
}
