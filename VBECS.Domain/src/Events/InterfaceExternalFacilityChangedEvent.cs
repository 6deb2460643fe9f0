/*
 * Event that carries a new external facility string for an interface; null and empty values are
 * stored unchanged.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class InterfaceExternalFacilityChangedEvent : IEvent
    {
        public InterfaceExternalFacilityChangedEvent(Guid id, string externalFacility, byte[] version)
        {
            Id = id;
            ExternalFacility = externalFacility;
            Version = version;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        public string ExternalFacility { get; }
    }
}
