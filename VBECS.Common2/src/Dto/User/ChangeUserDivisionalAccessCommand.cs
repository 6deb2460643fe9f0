/*
 * Command carrying a list of division role changes for one user, each paired with the role the
 * client last saw.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    [DataContract]
    public class ChangeUserDivisionalAccessCommand : Command
    {
        public ChangeUserDivisionalAccessCommand(Guid id, byte[] expectedVersion, IList<UserDivisionRoleChange> changedDivisionRoles) : base(id, expectedVersion)
        {
            // A null list becomes a new empty list, so ChangedDivisionRoles is never null and
            // readers can loop over it without a check.
            ChangedDivisionRoles = changedDivisionRoles ?? new List<UserDivisionRoleChange>();
        }

        [DataMember]
        public IList<UserDivisionRoleChange> ChangedDivisionRoles { get; }
    }
}
