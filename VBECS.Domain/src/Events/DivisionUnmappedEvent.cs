/*
 * Records that a division's mapping was removed. It carries only the division Id and Version, and
 * TimeStamp is left for later assignment.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionUnmappedEvent : IEvent
    {
        public DivisionUnmappedEvent(Guid id, byte[] version)
        {
            Id = id;
            Version = version;
        }

        #region IEvent Members
        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }
        #endregion
    }
}
