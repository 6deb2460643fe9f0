/*
 * Carries a user's new name as a get-only string. The constructor accepts the value without
 * checks, and TimeStamp stays at its default until assigned.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class UsersNameChangedEvent : IEvent
    {
        public UsersNameChangedEvent(Guid id, string newUserName, byte[] version)
        {
            Id = id;
            NewUserName = newUserName;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion

        public string NewUserName { get; }
    }
}
