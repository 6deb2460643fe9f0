/*
 * Records that a user was undefined. It carries the user Id, Version and a caller-supplied
 * TimeStamp, all set in the constructor.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class UsersUndefinedEvent : IEvent
    {
        public UsersUndefinedEvent(Guid id, DateTimeOffset timeStamp, byte[] version)
        {
            Id = id;
            Version = version;
            TimeStamp = timeStamp;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }

        #endregion

        public byte[] Version { get; set; }
    }
}
