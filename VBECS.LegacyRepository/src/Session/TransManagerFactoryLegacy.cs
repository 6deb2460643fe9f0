/*
 * Wires the legacy database into a Unity container and supplies the session that wraps a service
 * call's writes in one database transaction. ConfigureContainer registers the session and
 * repositories with a hierarchical lifetime and each aggregate's event store as a named
 * registration; CreateManager then resolves the session from the container it is handed.
 * LegacyRepositorySession runs the base session's transaction steps around the stored-procedure
 * transaction and rolls back on dispose if a transaction is still open. GetEnvironmentInfo reads
 * three global settings and joins them with '|'.
 */
using System.Linq;
using renrelio.vbecs.Common;
using Unity;
using Unity.Lifetime;
using VBECS.CQRS.Events;
using VBECS.Domain.AppServices;
using VBECS.Domain.RepositoryContracts;
using VBECS.Domain.TransManager;
using VBECS.LegacyRepository.EventStore;
using VBECS.LegacyRepository.Repository;
using VBECS.RepositoryDomain.Interfaces;
using VBECS.Shared.Contracts;

namespace VBECS.LegacyRepository.Session
{
    /// <summary>
    /// The VBECS database: registers its repositories, the event store of each aggregate (named after the aggregate
    /// type, as the aggregate store locator finds them) and the session whose unit of work is one database transaction
    /// </summary>
    public class TransManagerFactoryLegacy : ITransFactory
    {
        public IRepositorySession CreateManager(IRequestContext requestContext, IUnityContainer container)
        {
            // The session comes from the container, so its IRequestContext constructor argument
            // must be registered there; with the hierarchical lifetime one container hands back
            // the same session on each resolve.
            return container.Resolve<IRepositorySession>();
        }

        public void ConfigureContainer(IUnityContainer container)
        {
            // HierarchicalLifetimeManager keeps one instance per container, so each child
            // container gets its own session and repositories; the event stores use
            // PerResolveLifetimeManager and are created anew for each Resolve call.
            container.RegisterType<IRepositorySession, LegacyRepositorySession>(new HierarchicalLifetimeManager())
                     .RegisterType<IVbecsEndPointRepository, VbecsEndPointRepository>(new HierarchicalLifetimeManager())
                     .RegisterType<IDivisionRepository, DivisionRepository>(new HierarchicalLifetimeManager())
                     .RegisterType<ITimeZonesRepository, TimeZonesRepository>(new HierarchicalLifetimeManager())
                     .RegisterType<INationalFacilityRepository, NationalFacilityRepository>(new HierarchicalLifetimeManager())
                     .RegisterType<IGlobalConfigurationRepository, GlobalConfigurationRepository>(new HierarchicalLifetimeManager())
                     .RegisterType<IVbecsUserRepository, VbecsUserRepository>(new HierarchicalLifetimeManager())
                     .RegisterType<IVbecsUserRolesRepository, VbecsUserRolesRepository>(new HierarchicalLifetimeManager())
                     .RegisterType<IInterfaceRepository, InterfaceRepository>(new HierarchicalLifetimeManager())
                     .RegisterType<IEventStore, DivisionEventStore>(nameof(Domain.DomainModels.Division.Division), new PerResolveLifetimeManager())
                     .RegisterType<IEventStore, UserEventStore>(nameof(Domain.DomainModels.User.User), new PerResolveLifetimeManager())
                     .RegisterType<IEventStore, InterfaceEventStore>(nameof(Domain.DomainModels.Interfacing.Interface), new PerResolveLifetimeManager())
                     .RegisterType<IEventStore, ServiceEventStore>(nameof(Domain.DomainModels.Interfacing.Service), new PerResolveLifetimeManager());
        }

        /// <summary>
        /// The environment (global setting VbecsEnvironmentType of Vbecs), the VBECS version and the revision of the database
        /// </summary>
        public string GetEnvironmentInfo()
        {
            // Reads all Vbecs settings once, then picks three keys in a fixed order. A missing key
            // yields null, which string.Join writes as empty: environment Prod, no version and
            // revision 5 give "Prod||5". SingleOrDefault throws if a key appears twice.
            var settings = new GlobalConfigurationRepository().GetByApplicationName(ApplicationNames.Vbecs);
            return string.Join("|", new[] { "VbecsEnvironmentType", "VbecsVersion", "VbecsDatabaseRevision" }
                .Select(key => settings.SingleOrDefault(x => x.Id.Key == key)?.Value));
        }
    }

    /// <summary>
    /// The unit of work's session on the VBECS database: its writes are one transaction
    /// </summary>
    internal class LegacyRepositorySession : TransactionalSessionBase
    {
        public LegacyRepositorySession(IRequestContext requestContext)
            : base(requestContext)
        {
        }

        public override void BeginTransaction()
        {
            base.BeginTransaction();
            // The base session starts first and the database transaction second; CommitTransaction
            // and Rollback reverse this, ending the database transaction before the base
            // session's.
            StoredProcedure.BeginTransaction();
        }

        public override void CommitTransaction()
        {
            StoredProcedure.CommitTransaction();
            base.CommitTransaction();
        }

        public override void Rollback()
        {
            StoredProcedure.RollbackTransaction();
            base.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing while still in a transaction, as when an exception skipped the commit,
            // rolls the database back so no partial writes remain; the finalizer path, with
            // disposing false, leaves the transaction alone.
            if (disposing && IsInTranx)
            {
                Rollback();
            }
            base.Dispose(disposing);
        }
    }
}
