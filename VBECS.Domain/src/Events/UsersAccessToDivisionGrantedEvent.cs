/*
 * Records that the user identified by Id was granted a role in the division DivisionId. The role,
 * the division and a caller-supplied TimeStamp are all set at construction, and every property
 * keeps a public setter.
 */
using VBECS.CQRS.Events;
using System;
using VBECS.Common2.Dto.User;

namespace VBECS.Domain.Events
{
    public class UsersAccessToDivisionGrantedEvent : IEvent
    {
        public UsersAccessToDivisionGrantedEvent(Guid id, Guid divisionId, UserRoleTypeEnum role, byte[] version, DateTimeOffset timeStamp)
        {
            Id = id;
            Version = version;
            TimeStamp = timeStamp;
            DivisionId = divisionId;
            Role = role;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion

        public Guid DivisionId { get; set; }
        public UserRoleTypeEnum Role { get; set; }
    }
}
