/*
 * Command that gives the division identified by id a new accession area id, handing the expected
 * version to the base Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class AssignAccessionAreaCommand : Command
    {
        public Int32 NewAccessionAreaId { get; }

        public AssignAccessionAreaCommand(Guid id, Int32 newAccessionAreaId, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            NewAccessionAreaId = newAccessionAreaId;
        }
    }
}
