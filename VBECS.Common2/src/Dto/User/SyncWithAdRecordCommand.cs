/*
 * Command that syncs the user identified by id with an Active Directory record, carrying that
 * record's email and user name as data members.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    [DataContract]
    public class SyncWithAdRecordCommand : Command
    {
        public SyncWithAdRecordCommand(Guid id, byte[] expectedVersion, String adUserEmail, String adUserName) : base(id, expectedVersion)
        {
            AdUserEmail = adUserEmail;
            AdUserName = adUserName;
        }

        [DataMember]
        public String AdUserEmail { get; }

        [DataMember]
        public String AdUserName { get; }
    }
}
