/*
 * Signals that a division's label printer was enabled or disabled. IsEnabled holds the new state
 * and cannot be reassigned after construction.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionLabelPrinterStatusChangedEvent : IEvent
    {
        public DivisionLabelPrinterStatusChangedEvent(Guid id, bool isEnabled, byte[] version)
        {
            Id = id;
            IsEnabled = isEnabled;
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

        public bool IsEnabled { get; }
    }
}
