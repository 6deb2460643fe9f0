/*
 * Event that carries a new external endpoint for an interface, with its id and version; the
 * endpoint is stored as passed, null included.
 */
using System;
using VBECS.CQRS.Events;
using VBECS.Domain.Entities;

namespace VBECS.Domain.Events
{
    public class InterfaceExternalEndPointChangedEvent : IEvent
    {
        public InterfaceExternalEndPointChangedEvent(Guid id, VbecsEndPoint newExternalEndPoint, byte[] version)
        {
            Id = id;
            NewExternalEndPoint = newExternalEndPoint;
            Version = version;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        public VbecsEndPoint NewExternalEndPoint { get; }
    }
}
