/*
 * View name constants for the divisions list view and the single division view.
 */
namespace VBECS.Contract.ViewNames
{
    public static class ConfigureDivisionsViewNames
    {
        public const string ConfigureDivisionsView = "ConfigureDivisionsView";
        public const string ConfigureDivisionView = "ConfigureDivisionView";
    }
}
