using System;
using Microsoft.Practices.Unity;
using VBECS.CQRS.Bus;
using VBECS.CQRS.Events;
using VBECS.Domain.AppServices;
using VBECS.Domain.RepositoryContracts;
using VBECS.Domain.TransManager;
using VBECS.VistALinkRepository.RepositoryConcrete;
using VBECS.VistALinkRepository.Services;


namespace VBECS.VistALinkRepository.Session {
    class TransManagerFactoryVistALink : ITransFactory {
        public IRepositorySession CreateManager(IRequestContext requestContext, IUnityContainer container) {
            return null;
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

        public string GetEnvironmentInfo() {
            throw new NotImplementedException();
        }
    }
}
