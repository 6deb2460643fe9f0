/*
 * Command that sets new initials for the user identified by id, passing the expected version to
 * the base Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    [DataContract]
    public class AssignNewUserInitialsCommand : Command
    {
        public AssignNewUserInitialsCommand(Guid id, byte[] expectedVersion, String newUserInitials) : base(id, expectedVersion)
        {
            NewUserInitials = newUserInitials;
        }

        [DataMember]
        public String NewUserInitials { get; }
    }
}
