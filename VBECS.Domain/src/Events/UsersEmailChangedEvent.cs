/*
 * Carries a user's new email as a get-only string. The constructor does not check it, so null or
 * empty values pass through, and TimeStamp is left unset.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class UsersEmailChangedEvent : IEvent
    {
        public UsersEmailChangedEvent(Guid id, string newUserEmail, byte[] version)
        {
            Id = id;
            NewUserEmail = newUserEmail;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion

        public string NewUserEmail { get; }
    }
}
