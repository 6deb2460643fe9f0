/*
 * Runs service calls in-process. Each dispatcher owns one root Unity container, set up with the
 * Log4Net extension, the event handlers and whatever each trans factory registers. Every call then
 * gets a disposable child container holding per-call registrations: user context, notifier,
 * request context, aggregate factory, repository and session. A UnitOfWork for the requested
 * service type is resolved from that child container to run the caller's delegate. Both public
 * ExecuteCommand overloads share this one path.
 */
using VBECS.Common2.ClientContext;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.CQRS.Domain;
using VBECS.CQRS.Domain.Factories;
using VBECS.Domain.AppServices;
using VBECS.Domain.Factories;
using VBECS.Domain.Helpers;
using VBECS.Domain.RepositoryContracts;
using VBECS.Domain.TransManager;
using VBECS.Domain.UnityLog4NetExtension;
using Unity;
using Unity.Lifetime;
using System;
using System.Collections.Generic;
using Repository = VBECS.CQRS.Domain.Repository;

namespace VBECS.Domain.Services
{
    public class InProcCommandDispatcher : ICommandDispatcher
    {
        private readonly IUnityContainer _container;

        static InProcCommandDispatcher()
        {
            // A static constructor runs once, before the first instance is created, so the mapping
            // configuration exists before any service can use it.
            AutoMapperConfigurator.Install();
        }

        /// <summary>
        /// A dispatcher whose services work on the stores the trans factories register, in one container (where two
        /// register the same contract, the later one's stands)
        /// </summary>
        public InProcCommandDispatcher(params ITransFactory[] transFactories)
            : this()
        {
            // Each assignment goes through the setter, so every factory configures the same
            // container. Only the last factory remains in _transFactory.
            foreach (var transFactory in transFactories)
            {
                TransFactory = transFactory;
            }
        }

        public InProcCommandDispatcher()
        {
            // The parameterless constructor builds the root container. The factory constructor
            // chains to it, so the container exists before any factory configures it.
            _container = new UnityContainer();
            _container.AddNewExtension<Log4NetExtension>();

            EventHandlersInstaller.Install(_container);
        }

        private ITransFactory _transFactory;
        private ITransFactory TransFactory
        {
            get { return _transFactory; }
            set
            {
                _transFactory = value;
                // The factory adds its registrations first; then the factory itself is registered
                // as a singleton so services can take ITransFactory.
                _transFactory.ConfigureContainer(_container);

                // register transfactory
                _container.RegisterInstance(_transFactory, new ContainerControlledLifetimeManager());
            }
        }

        private IDtoResponseEnvelop<TResult> do_execute_command<TService, TResult>(Func<TService, TResult> command, IUserContext userContext) where TService : class, IContract
        {
            // Disposing the child container at the end of the call ends every container-controlled
            // registration made below. Each call therefore gets its own user context, notifier,
            // request context, aggregate factory and repository, and nothing is shared between
            // calls.
            using (var childContainer = _container.CreateChildContainer())
            {
                // pass user context
                childContainer.RegisterInstance(userContext, new ContainerControlledLifetimeManager());

                // register business notifier
                childContainer.RegisterType<IBusinessNotifier, BusinessNotifier>(new ContainerControlledLifetimeManager());

                // register request context
                childContainer.RegisterType<IRequestContext, RequestContext>(new ContainerControlledLifetimeManager());

                // register domain objects for repository pattern
                childContainer.RegisterType<IAggregateFactory, AggregateFactory>(new ContainerControlledLifetimeManager());
                childContainer.RegisterType<IRepository, VBECS.CQRS.Domain.Repository>(new ContainerControlledLifetimeManager());
                // A per-resolve lifetime gives every object built during one Resolve call the same
                // session instance. A separate Resolve gets a new one.
                childContainer.RegisterType<CQRS.Domain.ISession, Session>(new PerResolveLifetimeManager());

                // creates unit of work object
                using (var uow = childContainer.Resolve<UnitOfWork<TService>>())
                {
                    // The result is returned from inside both using blocks, so the unit of work is
                    // disposed first and the child container after it.
                    return uow.DoWork(command);
                }
            }
        }

        public IDtoResponseEnvelop<TResult> ExecuteCommand<TService, TResult>(Func<TService, TResult> command, IUserContext userContext)
            where TService : class, IContract
            where TResult : DtoBase
        {
            return do_execute_command(command, userContext);
        }

        /// <summary>
        /// This overload accepts delegates that return a sequence of DTOs; the envelope then wraps
        /// the whole IEnumerable.
        /// </summary>
        public IDtoResponseEnvelop<IEnumerable<TResult>> ExecuteCommand<TService, TResult>(Func<TService, IEnumerable<TResult>> command, IUserContext userContext)
            where TService : class, IContract
            where TResult : DtoBase
        {
            return do_execute_command(command, userContext);
        }

    }
}
