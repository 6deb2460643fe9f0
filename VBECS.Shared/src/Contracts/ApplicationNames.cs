namespace VBECS.Shared.Contracts {
    // The application names of the global configuration
    public static class ApplicationNames {
        public const string Hl7Service = "Hl7Service";
    }
}
