/*
 * Gives server processes a template: Start forwards to the subclass's do_start, and Dispose
 * follows the standard dispose pattern, with the finalizer as a fallback.
 */
namespace VBECS.Services.Common.AppServices {
    public abstract class ServerProcessBase : IServerProcess {
        protected abstract void do_start();

        public IEventProcessor EventProcessor { get; internal set; }
        public string Name { get; internal set; }

        public void Start() {
            do_start();
        }

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing here; derived classes override it to release resources, and receive
        /// disposing as false when called from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing) {}

        ~ServerProcessBase() {
            Dispose(false);
        }
    }
}
