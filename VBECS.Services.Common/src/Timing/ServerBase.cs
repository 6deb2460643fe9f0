/*
 * Runs a timing server's loop on a background task driven by a cancellation token. Start launches
 * the subclass's do_start with the token; if that task faults, a continuation raises
 * FatalErrorOccured with the inner exception, cancels the token and clears the task. Stop and
 * Dispose share one path that cancels, waits and disposes, and it runs only once.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VBECS.Shared.AppServices;

namespace VBECS.Services.Common.Timing {
    public abstract class ServerBase : IServer {
        public abstract event EventHandler<EventArgs> TimeoutElapsed;        
        public event EventHandler<ThreadExceptionEventArgs> FatalErrorOccured;
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// The logger is keyed by ServerBase rather than the derived type, because GetCurrentMethod
        /// here runs inside ServerBase's own initializer.
        /// </summary>
        protected readonly ILogger Logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _disposed;
        private Task _task;

        protected ServerBase(int timeOut) {
            TimeOut = timeOut;
        }

        public void Start() {
            _task = Task.Factory.StartNew(() => do_start(_tokenSource.Token), _tokenSource.Token)
                .ContinueWith(t => {
                    if (null != FatalErrorOccured) {
                        FatalErrorOccured(this, null == t.Exception ? null : new ThreadExceptionEventArgs(t.Exception.InnerException));
                    }
                    _tokenSource.Cancel();
                    _task = null;
                }, TaskContinuationOptions.OnlyOnFaulted);
        }
        protected abstract void do_start(CancellationToken token);
        public void Stop() {
            Dispose(true);
        }
        public int TimeOut { get; private set; }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            if(!_disposed) {
                if(disposing) {
                    _tokenSource.Cancel();
                    var task = _task; // the continuation of a faulted worker clears _task
                    if(null != task) {
                        try {
                            // _task holds the continuation, not the worker; when the worker ends
                            // normally or is cancelled, the OnlyOnFaulted continuation is
                            // cancelled instead, and the resulting TaskCanceledException is an
                            // OperationCanceledException, which is absorbed below.
                            task.Wait();
                        }
                        catch (AggregateException ae) {
                            ae.Handle(e => e is OperationCanceledException);
                        }
                        task.Dispose();
                        _task = null;
                    }
                }
                _disposed = true;
            }
        }
        ~ServerBase() {
            Dispose(false);
        }
    }
}
