/*
 * Single view name constant for the VistALink status view.
 */
namespace VBECS.Contract.ViewNames
{
    public static class StatusViewNames
    {
        public const string VistALinkStatusView = "VistALinkStatusView";
    }
}
