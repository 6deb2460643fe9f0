/*
 * Region name constants for the shell's workspace, status and toast message regions, all using the
 * VbecsAdmin prefix.
 */
namespace VBECS.Contract.RegionNames
{
    public static class VbecsAdminShellRegionNames
    {
        public const string WorkspaceRegion = "VbecsAdmin.WorkspaceRegion";
        public const string StatusRegion = "VbecsAdmin.StatusRegion";
        public const string ToastMessagesRegion = "VbecsAdmin.ToastMessagesRegion";
    }
}
