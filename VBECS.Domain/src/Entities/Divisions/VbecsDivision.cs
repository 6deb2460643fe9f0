/*
 * Extends the base division with facility, lock-timeout, label-printer, report-printer,
 * accession-area and time-zone settings, all set once through the constructor. The report printer
 * is the one value filtered on the way in: it is kept only if it equals a name returned by
 * PrintersFactory, and otherwise null is stored.
 */
using System;
using System.Linq;
using VBECS.Domain.Factories;

namespace VBECS.Domain.Entities.Divisions
{
    public class VbecsDivision : Division
    {
        private string _reportPrinter;

        public VbecsDivision(Guid id, string divisionCode, string divisionName, bool isActive, bool isAssociated,
            Guid nationalFacilityId, int lockInactivityTimeout, VbecsEndPoint lablePrinterEndPoint, string reportPrinter,
            int accessionAreaId, bool observerDst, char timeZoneId, byte[] version)
            : base(id, divisionCode, divisionName, isActive, isAssociated, version)
        {
            NationalFacilityId = nationalFacilityId;
            LockInactivityTimeout = lockInactivityTimeout;
            LabelPrinterEndPoint = lablePrinterEndPoint;
            // Goes through the ReportPrinter setter, so an unknown printer name here leaves the
            // property null rather than failing construction.
            ReportPrinter = reportPrinter;
            AccessionAreaId = accessionAreaId;
            ObserverDst = observerDst;
            TimeZoneId = timeZoneId;
        }

        public Guid NationalFacilityId { get; protected set; }
        public int LockInactivityTimeout { get; protected set; }

        /// <summary>
        /// The bounds come from the DomainModels division class, and nothing here checks
        /// LockInactivityTimeout against them.
        /// </summary>
        public int LockInactivityTimeoutMin { get { return DomainModels.Division.Division.LockInactivityTimeoutMin; } }
        public int LockInactivityTimeoutMax { get { return DomainModels.Division.Division.LockInactivityTimeoutMax; } }
        public int AccessionAreaId { get; protected set; }
        public VbecsEndPoint LabelPrinterEndPoint { get; protected set; }
        public bool ObserverDst { get; protected set; }
        public char TimeZoneId { get; protected set; }
        public string ReportPrinter
        {
            get { return _reportPrinter; }

            protected set
            {
                // The printer list is fetched on each assignment and compared with exact string
                // equality, so "Printer1" does not match "printer1". An empty list makes All true,
                // so every name is then stored as null.
                var installedPrinters = PrintersFactory.CreateInstalledPrinters();
                if (installedPrinters.All(x => x != value))
                {
                    _reportPrinter = null;
                    return;
                }
                _reportPrinter = value;
            }
        }
    }
}
