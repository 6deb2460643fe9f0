/*
 * Adds a timeout-elapsed event to the common server contract.
 */
using System;

namespace VBECS.Services.Common.Timing {
    public interface IServer : renrelio.vbecs.Common.IServer {
        event EventHandler<EventArgs> TimeoutElapsed;
    }
}
