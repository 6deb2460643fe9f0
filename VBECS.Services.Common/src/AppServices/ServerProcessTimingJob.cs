/*
 * Repeatedly invokes the event processor with null arguments, spin-waiting between calls, until
 * cancellation is requested, then exits by throwing OperationCanceledException.
 */
using System;
using System.Threading;

namespace VBECS.Services.Common.AppServices {
    public class ServerProcessTimingJob : ServerProcessBaseAsync {
        protected override void do_start(CancellationToken token) {

            while(true) {
                if(token.IsCancellationRequested) {
                    Console.WriteLine("Canceled while running.");
                    token.ThrowIfCancellationRequested();
                }

                EventProcessor.Process(null);
                Thread.SpinWait(500000000);
            }
        }
    }
}
