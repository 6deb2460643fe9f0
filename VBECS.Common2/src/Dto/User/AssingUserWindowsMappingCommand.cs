/*
 * Command that sets the Windows logon id, VBECS user name and e-mail of the user whose id the base
 * Command carries. The constructor passes values through unchanged, with no null or format checks.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    [DataContract]
    public class AssingUserWindowsMappingCommand : Command
    {
        public AssingUserWindowsMappingCommand(Guid id, byte[] expectedVersion, String logonId, String vbecsUserName, String userEmail) : base(id, expectedVersion)
        {
            LogonId = logonId;
            VbecsUserName = vbecsUserName;
            UserEmail = userEmail;
        }

        [DataMember]
        public String LogonId { get; }

        [DataMember]
        public String VbecsUserName { get; }

        [DataMember]
        public String UserEmail { get; }
    }
}
