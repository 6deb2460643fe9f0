/*
 * Event that carries a new alerts email for a service; the address is stored as given, without
 * checks.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class ServiceAlertsEmailChangedEvent : IEvent
    {
        public ServiceAlertsEmailChangedEvent(Guid id, string newAlertsEmail, byte[] version)
        {
            Id = id;
            NewAlertsEmail = newAlertsEmail;
            Version = version;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        public string NewAlertsEmail { get; }
    }
}
