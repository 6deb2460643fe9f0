/*
 * Holds one configuration value, keyed by application name and key, together with a row version.
 * After construction only the value can change, through RecordNewValue.
 */
namespace VBECS.Domain.Entities
{
    public class GlobalConfigurationKey
    {
        public string ApplicationName { get; set; }
        public string Key { get; set; }
    }

    public class GlobalConfiguration : IEntity<GlobalConfigurationKey>
    {
        public GlobalConfiguration(GlobalConfigurationKey id, string value, byte[] rowVersion)
        {
            Id = id;
            Value = value;
            RowVersion = rowVersion;
        }

        public GlobalConfigurationKey Id { get; protected set; }
        public string Value { get; protected set; }
        public byte[] RowVersion { get; protected set; }
        public void RecordNewValue(string value)
        {
            // RowVersion is not touched here, so it keeps the value given at construction.
            Value = value;
        }
    }
}
