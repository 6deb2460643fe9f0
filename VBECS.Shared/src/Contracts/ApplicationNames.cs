namespace VBECS.Shared.Contracts {
    // The application names of the global configuration
    public static class ApplicationNames {
        public const string Vbecs = "Vbecs";
        public const string Hl7Service = "Hl7Service";
        public const string VistALinkService = "VistALinkService";
        public const string VBECSAdmin = "VBECSAdmin";
    }
}
