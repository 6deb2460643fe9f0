/*
 * String constants naming the modules for connect, toast messages, VistALink connect, and the
 * configuration of interfaces, users and divisions, so every reference uses one shared value.
 */
namespace VBECS.Contract
{
    public static class ModuleNames
    {
        public const string ConnectModuleName = "VBECS.Module.Connect";
        public const string ToastMessagesModuleName = "VBECS.Module.ToastMessages";
        public const string VistALinkConnectModuleName = "VBECS.Module.VistALinkConnect";
        public const string ConfigureInterfacesModuleName = "VBECS.Module.ConfigureInterfaces";
        public const string ConfigureUsersModuleName = "VBECS.Module.ConfigureUsers";
        public const string ConfigureDivisionsModuleName = "VBECS.Module.ConfigureDivisions";
    }
}
