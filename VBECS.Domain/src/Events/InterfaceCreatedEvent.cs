/*
 * Event that creates an interface with its type, display name, endpoints and flags. The display
 * name is required; the two endpoints may be null.
 */
using System;
using VBECS.Common2.Dto.Interfacing;
using VBECS.CQRS.Events;
using VBECS.Domain.Entities;

namespace VBECS.Domain.Events
{
    public class InterfaceCreatedEvent : IEvent
    {
        public InterfaceCreatedEvent(Guid id, InterfacingTypeEnum type, DateTimeOffset timeStamp, string displayName,
            VbecsEndPoint endPoint, VbecsEndPoint vistaBrokerEndPoint, bool isActive, bool isRequired,
            string externalFacility = null)
        {
            // Only a null display name throws; an empty string is accepted.
            if (displayName == null) throw new ArgumentNullException(nameof(displayName));

            Id = id;
            TimeStamp = timeStamp;
            Type = type;
            DisplayName = displayName;
            EndPoint = endPoint;
            VistaBrokerEndPoint = vistaBrokerEndPoint;
            IsActive = isActive;
            IsRequired = isRequired;
            // Optional and null by default, which is why it is the last parameter.
            ExternalFacility = externalFacility;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public InterfacingTypeEnum Type { get; }
        /// <summary>
        /// Not set by the constructor; it stays null unless assigned afterwards.
        /// </summary>
        public byte[] Version { get; set; }

        public string DisplayName { get; }
        public VbecsEndPoint EndPoint { get; }
        public VbecsEndPoint VistaBrokerEndPoint { get; }

        public bool IsActive { get; }
        public bool IsRequired { get; }
        public string ExternalFacility { get; }
    }
}
