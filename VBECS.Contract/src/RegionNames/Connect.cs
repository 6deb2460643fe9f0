namespace VBECS.Contract.RegionNames
{
    public static class VbecsAdminConnectRegionNames
    {
        public const string WorkspaceRegion = "VbecsAdmin.HomeRegion";
        public const string ConfigurationSectionRegion = "VbecsAdmin.ConfigurationSectionRegion";
    }
}
