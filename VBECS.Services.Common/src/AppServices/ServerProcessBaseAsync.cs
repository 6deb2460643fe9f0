/*
 * Runs a server process's work on a background task and stops it on dispose. Start reaches the
 * parameterless do_start, which launches the token-taking overload with a shared cancellation
 * token. Dispose cancels that token, waits for the task, absorbs only cancellation faults, then
 * disposes the task; repeated calls do this work once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VBECS.Services.Common.AppServices {
    public abstract class ServerProcessBaseAsync : ServerProcessBase {
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private Task _task;

        protected override void do_start() {
            // Passing the token to StartNew as well means a task cancelled before it begins never
            // runs the work.
            _task = Task.Factory.StartNew(() => do_start(_tokenSource.Token), _tokenSource.Token);
        }

        protected abstract void do_start(CancellationToken token);

        private bool _disposed;

        protected override void Dispose(bool disposing) {

            if(!_disposed) {
                if(disposing) {
                    // Cancel the Task
                    _tokenSource.Cancel();
                    if(null != _task) {
                        // Wait for the Task to exit first
                        try {
                            // Wait rethrows the worker's failures wrapped in AggregateException;
                            // below, only OperationCanceledException entries are absorbed, and any
                            // other exception propagates out of Dispose.
                            _task.Wait();
                        }
                        catch(AggregateException ae) {
                            // Ignore 'Canceled' message
                            ae.Handle(e => e is OperationCanceledException);
                        }
                        // Dispose the Task second
                        _task.Dispose();
                        _task = null;
                    }
                }
                _disposed = true;
            }

            // Call base class dispose
            base.Dispose(disposing);
        }

    }
}
