/*
 * Holds one division's settings: code, name, active flag, printer and timeout values, time-zone
 * and service flags. It also holds the Guid or integer ids of its national facility, label printer
 * endpoint, accession area and local supplier.
 */
using System;

namespace VBECS.RepositoryDomain.Entities
{
    public class VbecsDivision
    {
        public Guid Id { get; set; }

        public string DivisionCode { get; set; }

        public string DivisionName { get; set; }

        public bool IsActive { get; set; }

        public Guid NationalFacilityId { get; set; }

        public int LabelPrinterEndPointId { get; set; }

        public int LockInactivityTimeout { get; set; }

        public byte[] RowVersion { get; set; }

        public string ReportPrinter { get; set; }

        public int AccessionAreaId { get; set; }

        public bool ObserverDst { get; set; }

        public bool IsFullService { get; set; }

        /// <summary>
        /// A single char, the same type as TimeZone.Id.
        /// </summary>
        public char TimeZoneId { get; set; }

        public bool LabelPrinterUseIndicator { get; set; }

        public Guid LocalSupplierId { get; set; }
    }
}
