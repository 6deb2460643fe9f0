/*
 * Command that adds and removes order mappings for the division identified by id in one call,
 * handing the expected version to the base Command.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class AssignOrdersMappingCommand : Command
    {
        public AssignOrdersMappingCommand(Guid id, IList<MappedDivision> newMappings, IList<Guid> removedMappings, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            // Null lists become empty lists, so handlers can iterate both without null checks.
            NewMappings = newMappings ?? new List<MappedDivision>();
            RemovedMappings = removedMappings ?? new List<Guid>();
        }

        [DataMember]
        public IList<MappedDivision> NewMappings { get; }

        [DataMember]
        public IList<Guid> RemovedMappings { get; }
    }
}
