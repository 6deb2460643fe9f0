/*
 * Command that sets both daylight-saving observance and the single-character time zone id for the
 * division identified by id, passing the expected version to the base Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class AssignTimeSettingsCommand : Command
    {
        public Boolean ObserveDts { get; }
        public Char TimeZoneId { get; }

        public AssignTimeSettingsCommand(Guid id, Boolean observeDts, Char timeZoneId, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            ObserveDts = observeDts;
            TimeZoneId = timeZoneId;
        }
    }
}
