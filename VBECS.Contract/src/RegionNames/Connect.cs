/*
 * Region name constants for the home region and the configuration section region, each with the
 * VbecsAdmin prefix.
 */
namespace VBECS.Contract.RegionNames
{
    public static class VbecsAdminConnectRegionNames
    {
        public const string HomeRegion = "VbecsAdmin.HomeRegion";
        public const string ConfigurationSectionRegion = "VbecsAdmin.ConfigurationSectionRegion";
    }
}
