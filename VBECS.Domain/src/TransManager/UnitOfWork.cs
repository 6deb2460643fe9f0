/*
 * Runs one service call as a unit. It checks authorization when the service supports it, opens a
 * transaction on transactional repository sessions, and runs the work. It then commits the domain
 * session and the transaction, and wraps the result with warnings and client notices in a
 * DtoResponse. Exceptions raised inside the call are logged, rolled back and returned in the
 * envelope, not rethrown.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using VBECS.CQRS.Domain;
using VBECS.Common2.Message;
using VBECS.Domain.AppServices;
using VBECS.Domain.Service;

namespace VBECS.Domain.TransManager
{
    internal class UnitOfWork<TService> : IDisposable
    {
        private readonly IRepositorySession _repositorySession;
        private readonly IRequestContext _requestContext;
        private readonly ISession _domainSession;
        private readonly TService _service;
        private readonly ILog _logger;

        protected bool IsDisposed;
        private const int MaxDeadlockRetries = 3;
        /// <summary>
        /// Counts deadlock retries over the whole life of this instance and is never reset. A
        /// second DoWork on the same object therefore gets only the retries left over from the
        /// first.
        /// </summary>
        private int _deadlockRetries;

        public UnitOfWork(IRepositorySession repositorySession, ISession domainSession, IRequestContext requestContext,
            TService service, ILog logger)
        {
            if (repositorySession == null)
                throw new ArgumentNullException("repositorySession");
            if (domainSession == null)
                throw new ArgumentNullException("domainSession");
            if (requestContext == null)
                throw new ArgumentNullException("requestContext");

            _requestContext = requestContext;
            _repositorySession = repositorySession;
            _domainSession = domainSession;
            _service = service;
            _logger = logger;
        }

        public TService Service { get { return _service; } }

        public IDtoResponseEnvelop<T> DoWork<T>(Func<TService, T> command)
        {
            // The delegate is closed over the stored service, so do_work can re-run the same call
            // on a deadlock retry.
            return do_work(() => command.Invoke(_service));
        }

        private IDtoResponseEnvelop<T> do_work<T>(Func<T> work)
        {
            try
            {
                if (work == null)
                    throw new BusinessException(BusinessExceptionEnum.Unknown, "No work is provided");

                // Only services implementing IAuthorizationManager are checked. A refusal comes
                // back as an Authorization business error before any transaction begins.
                if (_service is IAuthorizationManager && !((IAuthorizationManager)_service).CheckAccessCore())
                {
                    throw new BusinessException(BusinessExceptionEnum.Authorization, _service + ": Un-authorized access");
                }

                if (_repositorySession is ITransactionalSession)
                    ((ITransactionalSession)_repositorySession).BeginTransaction();

                T retVal;
                try
                {
                    retVal = work();
                }
                catch (TargetInvocationException ex)
                {
                    // Unwraps reflection-wrapped exceptions, so a BusinessException thrown by the
                    // service reaches the BusinessException handler below instead of the
                    // unexpected-error one.
                    if (ex.InnerException != null)
                        throw ex.InnerException;
                    throw;
                }

                // The domain session is committed before the repository transaction. A failure
                // while committing aggregates therefore still lands in the catch blocks and rolls
                // the transaction back.
                _domainSession.Commit();

                if (_repositorySession is ITransactionalSession)
                    ((ITransactionalSession)_repositorySession).CommitTransaction();

                var response = new DtoResponse<T>(retVal);
                _repositorySession.CheckForWarnings(response);
                if (_requestContext.Notifier.HasClientNotices)
                {
                    response.Response.AddClientNotices(_requestContext.Notifier.RetrieveClientNotices());
                }

                if (response.Response.HasWarning)
                    _logger.Warn($"Service call finished with warnings:{Environment.NewLine}" +
                                 $"{string.Join(",",response.Response.BusinessWarnings.Select(w => w.Message))}");
                return response;
            }
            catch (BusinessException ex)
            {
                
                _logger.Error($"Failed processing {_service.GetType()}",ex);
                if (_repositorySession is ITransactionalSession)
                    ((ITransactionalSession)_repositorySession).Rollback();

                var response = new DtoResponse<T>();
                response.Response.AddBusinessException(ex);
                if (_requestContext.Notifier.HasClientNotices)
                {
                    response.Response.AddClientNotices(_requestContext.Notifier.RetrieveClientNotices());
                }
                return response;
            }
            catch (Exception ex)
            {
                _logger.Error($"Un-expected error during processing {_service.GetType()}", ex);
                if (_repositorySession is ITransactionalSession)
                    ((ITransactionalSession)_repositorySession).Rollback();

                // The match on the message text is case-sensitive. Each retry rolls back, waits 1
                // to 99 ms because Next's upper bound is exclusive, and then re-runs the whole
                // sequence, including authorization and BeginTransaction. With a limit of 3, a
                // fourth deadlock is returned as an unexpected error.
                if (ex.Message.Contains("deadlock") && ++_deadlockRetries <= MaxDeadlockRetries)
                {
                    Thread.Sleep(new Random().Next(1, 100));
                    return do_work(work);
                }

                var response = new DtoResponse<T>();
                // The original exception is kept as the inner cause, while the response carries a
                // generic NotExpected error.
                response.Response.AddBusinessException(new BusinessException(BusinessExceptionEnum.NotExpected,
                    "Unexpected server error", ex));
                if (_requestContext.Notifier.HasClientNotices)
                {
                    response.Response.AddClientNotices(_requestContext.Notifier.RetrieveClientNotices());
                }
                return response;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            _repositorySession.Dispose();

            IsDisposed = true;
        }

        ~UnitOfWork()
        {
            // Finalization passes false, which returns at once, so the repository session is
            // released only through an explicit Dispose.
            Dispose(false);
        }
    }
}
