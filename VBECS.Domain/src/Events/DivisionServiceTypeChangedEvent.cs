/*
 * Records a change of a division's service type as the single get-only flag IsFullService, which
 * is fixed at construction. The constructor does not set TimeStamp.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionServiceTypeChangedEvent : IEvent
    {
        public DivisionServiceTypeChangedEvent(Guid id, bool isFullService, byte[] version)
        {
            Id = id;
            IsFullService = isFullService;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public bool IsFullService { get; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
    }
}
