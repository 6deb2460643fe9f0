/*
 * Carries a division's new report printer as a plain string that the constructor does not check.
 * The value is get-only, while Id, TimeStamp and Version stay settable.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionReportPrinterChangedEvent : IEvent
    {
        public DivisionReportPrinterChangedEvent(Guid id, string newReportPrinter, byte[] version)
        {
            Id = id;
            NewReportPrinter = newReportPrinter;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public string NewReportPrinter { get; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
    }
}
