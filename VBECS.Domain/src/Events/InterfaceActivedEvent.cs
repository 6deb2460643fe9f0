/*
 * Event that activates an interface, carrying only its id and version; TimeStamp stays default
 * unless assigned later.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class InterfaceActivedEvent : IEvent
    {
        public InterfaceActivedEvent(Guid id, byte[] version)
        {
            Id = id;
            Version = version;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }
    }
}
