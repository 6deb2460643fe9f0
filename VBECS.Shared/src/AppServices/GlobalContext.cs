using System.Configuration;

namespace VBECS.Shared.AppServices {
    // Global Context of the shared application services: the settings of this application
    public class GlobalContext : IGlobalContext {
        private static readonly GlobalContext InternalInstance = new GlobalContext();

        protected GlobalContext() {
            AppSettingsReader = new AppSettingsReader(ConfigurationManager.AppSettings.Get("ApplicationName"));
        }

        public static GlobalContext Instance() {
            return InternalInstance;
        }

        public AppSettingsReader AppSettingsReader { get; private set; }
    }
}
