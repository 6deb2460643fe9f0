/*
 * Event that carries a service's new endpoint together with its Windows service name, so both are
 * updated from one event. Neither value is checked for null.
 */
using System;
using VBECS.CQRS.Events;
using VBECS.Domain.Entities;

namespace VBECS.Domain.Events
{
    public class ServiceEndPointChangedEvent : IEvent
    {
        public ServiceEndPointChangedEvent(Guid id, VbecsEndPoint newEndPoint, string windowsServiceName,
            byte[] version)
        {
            Id = id;
            NewEndPoint = newEndPoint;
            WindowsServiceName = windowsServiceName;
            Version = version;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        public VbecsEndPoint NewEndPoint { get; }
        public string WindowsServiceName { get; }
    }
}
