/*
 * Adds transaction calls to the repository session, but at this level they only track IsInTranx.
 * Begin sets the flag, commit or rollback clears it, and no other work is done.
 */
using VBECS.Domain.AppServices;

namespace VBECS.Domain.TransManager
{
    public abstract class TransactionalSessionBase : RepositorySessionBase, ITransactionalSession
    {
        protected bool IsInTranx;

        protected TransactionalSessionBase(IRequestContext requestContext)
            : base(requestContext)
        {
        }

        public virtual void BeginTransaction()
        {
            IsInTranx = true;
        }

        public virtual void CommitTransaction()
        {
            IsInTranx = false;
        }

        public virtual void Rollback()
        {
            IsInTranx = false;
        }
    }
}
