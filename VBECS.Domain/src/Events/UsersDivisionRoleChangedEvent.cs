/*
 * Records that a user's role in one division moved from OldRole to NewRole. The constructor does
 * not compare the two values, so an event with equal old and new roles is accepted as given.
 */
using System;
using VBECS.Common2.Dto.User;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class UsersDivisionRoleChangedEvent : IEvent
    {
        public UsersDivisionRoleChangedEvent(Guid id, Guid divisionId, UserRoleTypeEnum oldRole, UserRoleTypeEnum newRole, byte[] version, DateTimeOffset timeStamp)
        {
            Id = id;
            Version = version;
            TimeStamp = timeStamp;
            DivisionId = divisionId;
            OldRole = oldRole;
            NewRole = newRole;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
        /// <summary>
        /// Identifies the division whose role changed. The event's Id identifies the user.
        /// </summary>
        public Guid DivisionId { get; set; }
        public UserRoleTypeEnum OldRole { get; set; }
        public UserRoleTypeEnum NewRole { get; set; }
    }
}
