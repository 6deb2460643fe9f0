using System.Configuration;

namespace VBECS.Shared.AppServices {
    // Global Context of the shared application services: the settings of this application
    public class GlobalContext : IGlobalContext {
        private static volatile GlobalContext _internalInstance;
        private static readonly object LocatorLock = new object();

        protected GlobalContext() {
            AppSettingsReader = new AppSettingsReader(ConfigurationManager.AppSettings.Get("ApplicationName"));
        }

        public static GlobalContext Instance() {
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

        public AppSettingsReader AppSettingsReader { get; private set; }
    }
}
