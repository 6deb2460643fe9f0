using System;
using Unity;
using VBECS.Common2.Message;

namespace VBECS.Domain.AppServices
{
    /// <summary>
    /// The repositories' side of a service call: it checks the call's warnings and is disposed with it
    /// </summary>
    public interface IRepositorySession : IDisposable
    {
        void CheckForWarnings<TResult>(IDtoResponseEnvelop<TResult> response);
    }

    /// <summary>
    /// A repository session whose writes form one transaction
    /// </summary>
    public interface ITransactionalSession : IRepositorySession
    {
        void BeginTransaction();

        void CommitTransaction();

        void Rollback();
    }

    /// <summary>
    /// Registers a store's repositories, event stores and session with the dispatcher's container
    /// </summary>
    public interface ITransFactory
    {
        /// <summary>
        /// The returned session is IDisposable. The caller receives it along with the duty to
        /// dispose it.
        /// </summary>
        IRepositorySession CreateManager(IRequestContext requestContext, IUnityContainer container);

        void ConfigureContainer(IUnityContainer container);

        /// <summary>
        /// The store's environment, VBECS version and revision, separated by '|'
        /// </summary>
        string GetEnvironmentInfo();
    }
}
