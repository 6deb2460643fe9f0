/*
 * Carries a division's new name, fixed once the event is built. The constructor accepts the string
 * without checks, so null or empty names reach handlers exactly as given.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionNameChangedEvent : IEvent
    {
        public DivisionNameChangedEvent(Guid id, string newDivisionName, byte[] version)
        {
            Id = id;
            NewDivisionName = newDivisionName;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion

        public string NewDivisionName { get; }
    }
}
