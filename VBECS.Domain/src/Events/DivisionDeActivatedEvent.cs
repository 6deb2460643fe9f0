/*
 * Records that a division was deactivated. It carries only the division Id and Version, and
 * TimeStamp stays at its default until assigned after construction.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionDeActivatedEvent : IEvent
    {
        public DivisionDeActivatedEvent(Guid id, byte[] version)
        {
            Id = id;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }

        #endregion

        public byte[] Version { get; set; }
    }
}
