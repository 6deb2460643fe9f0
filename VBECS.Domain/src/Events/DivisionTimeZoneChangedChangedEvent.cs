/*
 * Carries a division's new time zone identifier as a single char, so the identifier must fit in
 * one character. The constructor does not limit which characters are accepted, and it leaves
 * TimeStamp unset.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionTimeZoneChangedChangedEvent : IEvent
    {
        public DivisionTimeZoneChangedChangedEvent(Guid id, char newTimeZoneId, byte[] version)
        {
            Id = id;
            Version = version;
            NewTimeZoneId = newTimeZoneId;

        }

        #region IEvent Members
        public Guid Id { get; set; }
        public char NewTimeZoneId { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
    }
}
