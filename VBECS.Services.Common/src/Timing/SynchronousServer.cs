/*
 * Raises TimeoutElapsed once per TimeOut seconds until the token is cancelled, then ends by
 * throwing OperationCanceledException.
 */
using System;
using System.Threading;

namespace VBECS.Services.Common.Timing {
    public class SynchronousServer : ServerBase {
        public SynchronousServer(int timeOut)
            : base(timeOut) { }

        public override event EventHandler<EventArgs> TimeoutElapsed;
        protected override void do_start(CancellationToken token) {
            while(!token.IsCancellationRequested) {
                // Waiting on the token's handle lets cancellation cut a wait short; a TimeOut of
                // 30 waits 30000 ms, and false means the full wait elapsed without cancellation.
                if(false == token.WaitHandle.WaitOne(TimeOut*1000)) {
                    fire_timeout_elapsed_event();
                }
            }
            Console.WriteLine("Canceled while running.");
            token.ThrowIfCancellationRequested();
        }
        private void fire_timeout_elapsed_event() {
            if(null != TimeoutElapsed) {
                TimeoutElapsed(this, new EventArgs());
            }
        }
    }
}
