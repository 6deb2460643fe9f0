/*
 * Command that syncs the division identified by id with VistA and carries the VistA-side division
 * name. Here the expected version comes before that name in the constructor.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class SyncDivisionWithVistADataCommand : Command
    {
        public SyncDivisionWithVistADataCommand(Guid id, byte[] expectedVersion, String vistADivisionName)
            : base(id, expectedVersion)
        {
            VistADivisionName = vistADivisionName;
        }

        public String VistADivisionName { get; }
    }
}
