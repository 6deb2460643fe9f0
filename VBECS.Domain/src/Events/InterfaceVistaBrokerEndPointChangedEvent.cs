/*
 * Records that an interface's VistA broker endpoint changed. The new VbecsEndPoint is held in a
 * get-only property, so the reference cannot be replaced after construction.
 */
using System;
using VBECS.CQRS.Events;
using VBECS.Domain.Entities;

namespace VBECS.Domain.Events
{
    public class InterfaceVistaBrokerEndPointChangedEvent : IEvent
    {
        public InterfaceVistaBrokerEndPointChangedEvent(Guid id,VbecsEndPoint newVistaBrokerEndPoint, byte[] version)
        {
            Id = id;
            NewVistaBrokerEndPoint = newVistaBrokerEndPoint;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        /// <summary>
        /// The constructor does not set TimeStamp, so it stays at its default until assigned.
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion

        public VbecsEndPoint NewVistaBrokerEndPoint { get; }
    }
}
