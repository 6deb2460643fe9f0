/*
 * View name constants for the home view, toast messages, navigation buttons, help-about and the
 * configuration section; each value equals its constant name.
 */
namespace VBECS.Contract.ViewNames
{
    public static class ConnectViewNames
    {
        public const string HomeView = "HomeView";
        public const string ToastMessageView = "ToastMessageView";
        public const string NavigationButtons = "NavigationButtons";
        public const string HelpAbout = "HelpAbout";
        public const string ConfigurationSectionView = "ConfigurationSectionView";
    }
}
