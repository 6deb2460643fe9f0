/*
 * Carries a user's new initials as a get-only string. UserInitialsChangedHandler handles this
 * event and rejects initials that another user already holds, ignoring case.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class UsersInitialsChangedEvent :  IEvent
    {
        public UsersInitialsChangedEvent(Guid id, string newUserInitials, byte[] version)
        {
            Id = id;
            NewUserInitials = newUserInitials;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion

        public string NewUserInitials { get; }
    }
}
