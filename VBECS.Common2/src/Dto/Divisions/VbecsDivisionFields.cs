/*
 * Full setting set of a VBECS division: VistA offline name, service type, facility, accession
 * area, lock timeout with its allowed range, label and report printers, time settings, mapped
 * divisions and users. Its fields match those that the division commands in this namespace change
 * one at a time, and AdminDivisionAtributes carries it.
 */
using System;
using System.Collections.Generic;
using VBECS.Common2.Dto.VbecsEndPoint;

namespace VBECS.Common2.Dto.Divisions
{
    public class VbecsDivisionFields
    {
        /// <summary>
        /// Arguments are positional. accessionAreaId and lockInactivityTimeout are adjacent Int32s,
        /// as are the timeout min and max, so a swap still compiles.
        /// </summary>
        public VbecsDivisionFields(String vistADivisionNameOffline,
                                   Boolean isFullService,
                                   Guid nationalFacilityId,
                                   Int32 accessionAreaId,
                                   Int32 lockInactivityTimeout,
                                   VbecsEndPointDto labelPrinterEndPoint,
                                   Boolean labelPrinterUseIndicator,
                                   String reportPrinter,
                                   Boolean observeDst,
                                   Char timeZoneId,
                                   Int32 lockInactivityTimeoutMin,
                                   Int32 lockInactivityTimeoutMax,
                                   IList<AdminDivisionDto> mappedDivisions,
                                   IList<DivisionUser> divisionUsers)
        {
            VistADivisionNameOffline = vistADivisionNameOffline;
            IsFullService = isFullService;
            NationalFacilityId = nationalFacilityId;
            AccessionAreaId = accessionAreaId;
            LockInactivityTimeout = lockInactivityTimeout;
            LabelPrinterEndPoint = labelPrinterEndPoint;
            LabelPrinterUseIndicator = labelPrinterUseIndicator;
            ReportPrinter = reportPrinter;
            ObserveDst = observeDst;
            TimeZoneId = timeZoneId;
            // The min and max travel with the current timeout, for example a timeout of 20 within
            // 5 to 60. All three are stored as given, without being compared.
            LockInactivityTimeoutMin = lockInactivityTimeoutMin;
            LockInactivityTimeoutMax = lockInactivityTimeoutMax;
            // Null mapped-division and user lists become empty lists, so both collections are
            // non-null after construction.
            MappedDivisions = mappedDivisions ?? new List<AdminDivisionDto>();
            DivisionUsers = divisionUsers ?? new List<DivisionUser>();
        }

        public String VistADivisionNameOffline { get; protected set; }
        public IList<AdminDivisionDto> MappedDivisions { get; protected set; }
        public Guid NationalFacilityId { get; protected set; }
        public Int32 AccessionAreaId { get; protected set; }
        public Int32 LockInactivityTimeout { get; protected set; }
        /// <summary>
        /// LabelPrinterEndPoint is stored without a null guard, and LabelPrinterUseIndicator is a
        /// separate flag.
        /// </summary>
        public VbecsEndPointDto LabelPrinterEndPoint { get; protected set; }
        public Boolean LabelPrinterUseIndicator { get; protected set; }
        public String ReportPrinter { get; protected set; }
        public Boolean ObserveDst { get; protected set; }
        public Char TimeZoneId { get; protected set; }
        public Boolean IsFullService { get; protected set; }
        public Int32 LockInactivityTimeoutMin { get; protected set; }
        public Int32 LockInactivityTimeoutMax { get; protected set; }
        public IList<DivisionUser> DivisionUsers { get; protected set; }
    }
}
