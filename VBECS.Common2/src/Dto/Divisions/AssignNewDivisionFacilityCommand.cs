/*
 * Command that points the division identified by id at a new facility id, passing the expected
 * version to the base Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class AssignNewDivisionFacilityCommand : Command
    {
        public Guid NewFacilityId { get; }

        public AssignNewDivisionFacilityCommand(Guid id, Guid newFacilityId, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            NewFacilityId = newFacilityId;
        }
    }
}
