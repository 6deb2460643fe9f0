using renrelio.vbecs.Common;
using VBECS.Shared.DependencyInjection;

namespace VBECS.Services.Common.AppServices {
    // Global Context is a global container which can be referenced 
    // all over the application
    public class GlobalContext {
        // this is the internal instance of the container
        private static volatile GlobalContext _internalInstance;
        // lock object which is used to prevent more than one instance of global context
        private static readonly object LocatorLock = new object();

        /// <summary>
        /// Both values are resolved once, when the singleton is first built. A missing object or a
        /// wrong type throws out of Instance().
        /// </summary>
        protected GlobalContext() {
            ServiceProperties = (ServiceProperties)DiContext.AppContext.GetObject("ServiceProperties");
            Server = (IServer)DiContext.AppContext.GetObject("Server");
        }
        
        // instance method to get hold of the singleton instance of global context
        public static GlobalContext Instance() {
            // Double-checked locking. The field is volatile, so a thread that skips the lock still
            // sees a fully built instance.
            if(null != _internalInstance) {
                return _internalInstance;
            }
            lock(LocatorLock) {
                if(null == _internalInstance) {
                    _internalInstance = new GlobalContext();
                }
            }
            return _internalInstance;
        }


        /// <summary>
        /// Private setters keep both values fixed after construction.
        /// </summary>
        public ServiceProperties ServiceProperties { get; private set; }
        public IServer Server { get; private set; }
    }
}
