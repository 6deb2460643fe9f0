/*
 * Defines a named, disposable server process that is started once and exposes its event processor.
 */
using System;

namespace VBECS.Services.Common.AppServices {
    public interface IServerProcess : IDisposable {
        IEventProcessor EventProcessor { get; }
        string Name { get; }
        void Start();
    }
}
