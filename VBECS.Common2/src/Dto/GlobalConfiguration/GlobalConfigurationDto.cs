namespace VBECS.Common2.Dto.GlobalConfiguration
{
    // Filled by AutoMapper from the GlobalConfiguration entity (hence the private setters)
    public class GlobalConfigurationDto
    {
        /// <summary>
        /// Each setting is a string value stored under an application name and key.
        /// </summary>
        public string ApplicationName { get; private set; }
        public string Key { get; private set; }
        public string Value { get; private set; }
        public byte[] RowVersion { get; private set; }
    }
}
