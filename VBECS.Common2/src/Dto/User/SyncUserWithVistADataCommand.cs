/*
 * Command that brings one user's VBECS record in line with VistA. It carries the VistA DUZ, the
 * VistA name and a map from VistA division codes to VBECS division ids, alongside the id and
 * expected version held by Command.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    [DataContract]
    public class SyncUserWithVistADataCommand : Command
    {
        public SyncUserWithVistADataCommand(Guid id, byte[] expectedVersion, String vistAUserDuz, String vistAUserName, IDictionary<String, Guid?> vistAUserDivisions) : base(id, expectedVersion)
        {
            VistAUserDuz = vistAUserDuz;
            VistAUserName = vistAUserName;
            // A null map becomes an empty one. For example, { "500": someId, "600": null } keeps
            // both entries, and passing null gives zero entries rather than a null property.
            VistAUserDivisions = vistAUserDivisions ?? new Dictionary<String, Guid?>();
        }

        [DataMember]
        public String VistAUserDuz { get; }

        [DataMember]
        public String VistAUserName { get; }

        // VistA division code -> VBECS division id (null when the division is not defined in VBECS)
        [DataMember]
        public IDictionary<String, Guid?> VistAUserDivisions { get; }
    }
}
