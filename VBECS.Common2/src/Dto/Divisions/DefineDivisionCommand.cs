/*
 * Command that defines a division in one step. It carries the code, name, facility, accession
 * area, time settings, lock timeout, report printer and service type. The id and expected version
 * go to the base Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class DefineDivisionCommand : Command
    {
        /// <summary>
        /// Values are stored as given, with no checks. The daylight flag is named observeDst here,
        /// and the time zone is the same single-character id that TimeZoneDto carries.
        /// </summary>
        public DefineDivisionCommand(Guid id, String divisionCode, String divisionName, Guid nationalFacilityId, Int32 accessionAreaId, Char timeZoneId, Boolean observeDst, Int32 lockInactivityTimeout, String reportPrinter, bool isFullService, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            NationalFacilityId = nationalFacilityId;
            AccessionAreaId = accessionAreaId;
            TimeZoneId = timeZoneId;
            ObserveDst = observeDst;
            LockInactivityTimeout = lockInactivityTimeout;
            ReportPrinter = reportPrinter;
            IsFullService = isFullService;
        }

        public Guid NationalFacilityId { get; protected set; }
        public Int32 AccessionAreaId { get; protected set; }
        public Int32 LockInactivityTimeout { get; protected set; }
        public String ReportPrinter { get; protected set; }
        public String DivisionCode { get; protected set; }
        public String DivisionName { get; protected set; }
        public Boolean ObserveDst { get; protected set; }
        public Char TimeZoneId { get; protected set; }
        public Boolean IsFullService { get; protected set; }
    }
}
