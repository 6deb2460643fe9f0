/*
 * Registers the domain services, the event handlers, the event bus and the aggregate store locator
 * in a Unity container. Services and the locator live once per container or child container.
 * Handlers are named registrations, which is how they reach InProcessBus.
 */
using Unity;
using Unity.Lifetime;
using VBECS.Common2.ServiceContract; 
using VBECS.Common2.ServiceContract.Migration;
using VBECS.CQRS.Domain.LegacyStore;
using VBECS.CQRS.Events;
using VBECS.Domain.Entities;
using VBECS.Domain.Handlings;
using VBECS.Domain.Helpers.Domain;
using VBECS.Domain.Services;
using VBECS.Domain.Services.Migration;

namespace VBECS.Domain.Helpers
{
    public class EventHandlersInstaller
    {
        public static void Install(IUnityContainer container)
        {
            // HierarchicalLifetimeManager gives each child container its own instance and disposes
            // it with that container.
            container.RegisterType<IInterfacesService, InterfacesService>(new HierarchicalLifetimeManager());
            container.RegisterType<IGlobalConfigurationService, GlobalConfigurationService>(new HierarchicalLifetimeManager());
            container.RegisterType<IDivisionsService, DivisionsService>(new HierarchicalLifetimeManager());
            container.RegisterType<IUsersService, UsersService>(new HierarchicalLifetimeManager());
            container.RegisterType<INationalFacilityService, NationalFacilityService>(new HierarchicalLifetimeManager());
            container.RegisterType<IMigrationService, MigrationService>(new HierarchicalLifetimeManager());
            container.RegisterType<IVistALinkService, VistALinkService>(new HierarchicalLifetimeManager());
            container.RegisterType<IVbecsAuthenticationService, VbecsAuthenticationService>(new HierarchicalLifetimeManager());
            container.RegisterType<IVistAAuthenticationService, VistAAuthenticationService>(new HierarchicalLifetimeManager());

            // The names are required: Unity fills an IHandles[] parameter, such as InProcessBus's
            // constructor, from all named IHandles registrations. An unnamed one would be left
            // out.
            container.RegisterType<IHandles, ServiceEndPointChangedHandler>("ServiceEndPointChangedHandler", new PerResolveLifetimeManager());
            container.RegisterType<IHandles, UserInitialsChangedHandler>("UserInitialsChangedHandler", new PerResolveLifetimeManager());
            container.RegisterType<IHandles, InterfaceEndPointChangedHandler>("InterfaceEndPointChangedHandler", new PerResolveLifetimeManager());
            container.RegisterType<IHandles, DivisionUndefinedHandler>("DivisionUndefinedHandler", new PerResolveLifetimeManager());
            // This handler can throw a BusinessException during Publish, which stops the remaining
            // handlers and fails the change that raised the event.
            container.RegisterType<IHandles, UsersAccessToDivisionRemovedHandler>("UsersAccessToDivisionRemovedHandler", new PerResolveLifetimeManager());

            // PerResolveLifetimeManager shares one bus within a single resolve graph. Each new
            // top-level resolve builds a new bus and new handlers.
            container.RegisterType<IEventPublisher, InProcessBus>(new PerResolveLifetimeManager());
            // The locator gets the container that resolves it and looks up an event store named
            // after the aggregate type.
            container.RegisterType<IAggregateStoreLocator, AggregateStoreLocator>(new HierarchicalLifetimeManager());
        }
    }
}
