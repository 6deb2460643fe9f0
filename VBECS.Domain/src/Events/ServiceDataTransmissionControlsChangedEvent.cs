/*
 * Event that changes a service's acknowledgement timeout and retransmit attempts together. Both
 * are required ints here, although they are optional at service creation.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class ServiceDataTransmissionControlsChangedEvent : IEvent
    {
        public ServiceDataTransmissionControlsChangedEvent(Guid id, int newAckTimeout, int newRetransmitAttempts,
            byte[] version)
        {
            Id = id;
            NewAckTimeout = newAckTimeout;
            NewRetransmitAttempts = newRetransmitAttempts;
            Version = version;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        public int NewAckTimeout { get; }
        public int NewRetransmitAttempts { get; }
    }
}
