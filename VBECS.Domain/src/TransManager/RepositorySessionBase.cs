/*
 * Base for repository sessions. It records disposal and copies warnings gathered on the request
 * context's notifier into a response envelope.
 */
using System;
using VBECS.Common2.Message;
using VBECS.Domain.AppServices;

namespace VBECS.Domain.TransManager
{
    public abstract class RepositorySessionBase : IRepositorySession
    {
        protected readonly IRequestContext _requestContext;
        protected bool IsDisposed;

        protected RepositorySessionBase(IRequestContext requestContext)
        {
            _requestContext = requestContext;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path marks the session as disposed; a false argument
            // leaves IsDisposed unchanged.
            if (!disposing)
                return;

            IsDisposed = true;
        }

        public virtual void CheckForWarnings<TResult>(IDtoResponseEnvelop<TResult> response)
        {
            // A null envelope is ignored, and the notifier is not read in that case.
            if (response == null)
                return;

            if (_requestContext.Notifier.HasWarnings)
            {
                response.Response.AddBusinessWarnings(_requestContext.Notifier.RetrieveWarnings());
            }
        }
    }
}
