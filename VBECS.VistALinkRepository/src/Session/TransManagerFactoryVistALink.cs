/*
 * Creates VistALink repository sessions and registers the VistALink repositories and their helpers
 * in a Unity container. Every registration uses PerResolveLifetimeManager, so each Resolve call
 * builds new instances that are reused only within that one object graph. For example, the
 * RequestTokenContainer injected into a repository is created fresh for that resolve.
 */
using System;
using Unity;
using Unity.Lifetime;
using VBECS.CQRS.Events;
using VBECS.Domain.AppServices;
using VBECS.Domain.Helpers.Domain;
using VBECS.Domain.RepositoryContracts;
using VBECS.Domain.TransManager;
using VBECS.VistALinkRepository.RepositoryConcrete;
using VBECS.VistALinkRepository.Services;


namespace VBECS.VistALinkRepository.Session {
    public class TransManagerFactoryVistALink : ITransFactory {
        public IRepositorySession CreateManager(IRequestContext requestContext, IUnityContainer container) {
            // The session is built from the request context alone; the container argument is not
            // read.
            return new VistALinkRepositorySession(requestContext);
        }

        public void ConfigureContainer(IUnityContainer container) {
            container.RegisterType<IRepositorySession, VistALinkRepositorySession>(new PerResolveLifetimeManager())
                // VistALink Repository's service used by repository
                     .RegisterType<RequestTokenContainer>(new PerResolveLifetimeManager())

                // VistA Link Repository Concrete
                     .RegisterType<IVistAUserRepository, UserRepository>(new PerResolveLifetimeManager())
                     .RegisterType<IAccessionAreaRepository, AccessionAreaRepository>(new PerResolveLifetimeManager())
                     .RegisterType<IVistaDivisionRepository, DivisionRepository>(new PerResolveLifetimeManager())
                     .RegisterType<IVistAServerInfoFinder, ServerInfoFinder>(new PerResolveLifetimeManager())

                // Not Vista Link Repository, but only VistALink transParty can use it
                     .RegisterType<IEventPublisher, InProcessBus>(new PerResolveLifetimeManager());
        }

        // The VistALink library and its version
        public string GetEnvironmentInfo() {
            var library = typeof(renrelio.vbecs.DAL.VistALink.Client.RpcBrokerAccessVerify).Assembly.GetName();
            // The trailing String.Empty adds a final separator, giving name|version| with an empty
            // third field.
            return String.Join("|", library.Name, library.Version, String.Empty);
        }
    }
}
