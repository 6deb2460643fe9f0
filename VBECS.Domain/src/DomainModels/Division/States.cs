/*
 * Holds the two division states that Division reads from DivisionCreatedEvent's state list.
 * DivisionIsMapped names the division this one maps to. DivisionIsDefined carries the settings
 * that Division copies into its private fields at creation. Division needs one of the two and
 * rejects a list holding both.
 */
using System;
using VBECS.Domain.Entities;

namespace VBECS.Domain.DomainModels.Division
{
    public class DivisionIsMapped : IDivisionState
    {
        public DivisionIsMapped(Guid mappedTo)
        {
            MappedTo = mappedTo;
        }

        /// <summary>
        /// Becomes Division.MappedTo when this state is in the creation list.
        /// </summary>
        public Guid MappedTo { get; protected set; }
    }

    public class DivisionIsDefined : IDivisionState
    {
        /// <summary>
        /// Nothing is validated here. Division rejects a LockInactivityTimeout outside 5 to 15 and
        /// stores null for a ReportPrinter that is not among the installed printers.
        /// </summary>
        public DivisionIsDefined(string reportPrinter, Guid nationalFacilityId, int lockInactivityTimeout,
            int accessionAreaId, VbecsEndPoint labelPrinterEndPoint, bool observerDst, char timeZoneId,
            bool isFullService, bool labelPrinterUseIndicator)
        {
            ReportPrinter = reportPrinter;
            NationalFacilityId = nationalFacilityId;
            LockInactivityTimeout = lockInactivityTimeout;
            AccessionAreaId = accessionAreaId;
            LabelPrinterEndPoint = labelPrinterEndPoint;
            ObserverDst = observerDst;
            TimeZoneId = timeZoneId;
            IsFullService = isFullService;
            LabelPrinterUseIndicator = labelPrinterUseIndicator;
        }

        public Guid NationalFacilityId { get; protected set; }
        public int LockInactivityTimeout { get; protected set; }
        public int AccessionAreaId { get; protected set; }
        public VbecsEndPoint LabelPrinterEndPoint { get; protected set; }
        public bool LabelPrinterUseIndicator { get; protected set; }
        public bool ObserverDst { get; protected set; }
        public char TimeZoneId { get; protected set; }
        public string ReportPrinter { get; protected set; }
        public bool IsFullService { get; protected set; }
    }
}
