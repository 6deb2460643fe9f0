/*
 * Command that updates only the stored VistA user name of the user the base Command identifies,
 * checked against the expected version.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    [DataContract]
    public class SyncVistAUserNameCommand : Command
    {
        public SyncVistAUserNameCommand(Guid id, byte[] expectedVersion, String vistAUserName) : base(id, expectedVersion)
        {
            VistAUserName = vistAUserName;
        }

        [DataMember]
        public String VistAUserName { get; }
    }
}
