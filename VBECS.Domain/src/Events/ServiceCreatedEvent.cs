/*
 * Event that creates a service with its type, display name, Windows service name, endpoint and
 * optional transmission settings. The endpoint and display name are required; the other values may
 * be null.
 */
using System;
using VBECS.Common2.Dto.Interfacing;
using VBECS.CQRS.Events;
using VBECS.Domain.Entities;

namespace VBECS.Domain.Events
{
    public class ServiceCreatedEvent : IEvent
    {
        public ServiceCreatedEvent(Guid id, InterfacingTypeEnum type, DateTimeOffset timeStamp, string displayName,
            string windowsServiceName, VbecsEndPoint endPoint, int? ackTimeout = null, int? retransmitAttempts = null,
            string alertsEmail = null)
        {
            // The endpoint is checked before the name, so if both are null the exception names
            // endPoint.
            if (endPoint == null) throw new ArgumentNullException(nameof(endPoint));
            if (displayName == null) throw new ArgumentNullException(nameof(displayName));

            Id = id;
            TimeStamp = timeStamp;
            Type = type;
            DisplayName = displayName;
            WindowsServiceName = windowsServiceName;
            EndPoint = endPoint;
            // AckTimeout, RetransmitAttempts and AlertsEmail default to null when omitted, unlike
            // the non-nullable values in ServiceDataTransmissionControlsChangedEvent.
            AckTimeout = ackTimeout;
            RetransmitAttempts = retransmitAttempts;
            AlertsEmail = alertsEmail;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public InterfacingTypeEnum Type { get; }
        public byte[] Version { get; set; }

        public string DisplayName { get; }
        public string WindowsServiceName { get; }
        public VbecsEndPoint EndPoint { get; }

        public int? AckTimeout { get; }
        public int? RetransmitAttempts { get; }
        public string AlertsEmail { get; }
    }
}
