/*
 * Carries a division's new lock timeout as a get-only int. The constructor does no range check, so
 * any int, including zero or a negative value, passes through unchanged.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionLockTimeoutChangedEvent : IEvent
    {
        public DivisionLockTimeoutChangedEvent(Guid id, int newLocktimout, byte[] version)
        {
            Id = id;
            NewLocktimout = newLocktimout;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public int NewLocktimout { get; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
    }
}
