using Spring.Context;

namespace VBECS.Shared.DependencyInjection {
    // The application's object container, built at start from its Spring XML files
    public static class DiContext {
        public static IApplicationContext AppContext { get; set; }
    }
}
