/*
 * View name constants for the interfaces list and single interface views.
 */
namespace VBECS.Contract.ViewNames
{
    public static class ConfigureInterfacesViewNames
    {
        public const string InterfacesListView = "InterfacesListView";
        public const string InterfaceView = "InterfaceView";
    }
}
