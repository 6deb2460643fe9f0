/*
 * Command carrying the external facility text an interface should report; the string is stored as
 * given, null or empty included, with no check.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    [DataContract]
    public class ChangeInterfacesExternalFacilityCommand : Command
    {
        public ChangeInterfacesExternalFacilityCommand(Guid id, byte[] expectedVersion, string newExternalFacility) : base(id, expectedVersion)
        {
            NewExternalFacility = newExternalFacility;
        }

        [DataMember]
        public string NewExternalFacility { get; }
    }
}
