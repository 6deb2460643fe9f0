/*
 * Records that a division's label printer endpoint changed. The new VbecsEndPoint is held in a
 * get-only property, so the reference is fixed once the event is built.
 */
using System;
using VBECS.CQRS.Events;
using VBECS.Domain.Entities;

namespace VBECS.Domain.Events
{
    public class DivisionLabelPrinterEndPointChangedEvent : IEvent
    {
        public DivisionLabelPrinterEndPointChangedEvent(Guid id, VbecsEndPoint newLabelPrinterEndPoint, byte[] version)
        {
            Id = id;
            NewLabelPrinterEndPoint = newLabelPrinterEndPoint;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        /// <summary>
        /// The constructor leaves TimeStamp at its default; it must be assigned separately.
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion

        public VbecsEndPoint NewLabelPrinterEndPoint { get; }
    }
}
