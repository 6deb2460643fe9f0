using System;
using VBECS.Common2.Dto.User;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    /// <summary>
    /// Records that the user identified by Id lost access to DivisionId. The event keeps the role
    /// held before removal in OldRole, together with a Force flag and a caller-supplied TimeStamp.
    /// </summary>
    public class UsersAccessToDivisionRemovedEvent : IEvent
    {
        public UsersAccessToDivisionRemovedEvent(Guid id, Guid divisionId, bool force, UserRoleTypeEnum oldRole, byte[] version, DateTimeOffset timeStamp)
        {
            Id = id;
            OldRole = oldRole;
            Version = version;
            TimeStamp = timeStamp;
            DivisionId = divisionId;
            Force = force;
        }

        /// <summary>
        /// Passed through unchanged. This type gives the flag no behaviour of its own, so its
        /// effect depends entirely on the consumers that read it.
        /// </summary>
        public bool Force { get; set; }
        #region IEvent Members

        public Guid Id { get; set; }
        public UserRoleTypeEnum OldRole { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion


        public Guid DivisionId { get; set; }
    }
}
