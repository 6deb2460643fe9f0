/*
 * Models one division as an event-sourced aggregate. The public constructor only records a
 * DivisionCreatedEvent, and the private Apply handler for that event checks the code, name and
 * state list and fills the division in. A division is either defined, with its settings in a
 * private VbecsDivisionFields object, or mapped to another division through MappedTo, and never
 * both. Most Assign and Change methods refuse mapped or undefined divisions, skip unchanged
 * values, and otherwise update the field and record a change event carrying the caller's version.
 * Undefine clears the settings and records undefined events for this division and for each
 * division mapped to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using VBECS.Common2.Message;
using VBECS.CQRS.Domain;
using VBECS.CQRS.Events;
using VBECS.Domain.AppServices;
using VBECS.Domain.Entities;
using VBECS.Domain.Events;
using VBECS.Domain.Factories;

namespace VBECS.Domain.DomainModels.Division
{
    public class Division : AggregateRoot
    {
        private readonly IRequestContext _requestContext;
        /// <summary>
        /// Non-null only for a defined division; it is null for a mapped division and after
        /// Undefine, and the setter guards depend on that.
        /// </summary>
        private VbecsDivisionFields _vbecsFields;

        /// <summary>
        /// Inclusive bounds, checked both at creation and in AssignNewLockTimeout: 5 and 15 pass, 4
        /// and 16 throw.
        /// </summary>
        public static int LockInactivityTimeoutMin { get; } = 5;
        public static int LockInactivityTimeoutMax { get; } = 15;

        /// <summary>
        /// Stores only the request context; Id, code, name and settings all stay unset here.
        /// </summary>
        private Division(IRequestContext requestContext)
        {
            _requestContext = requestContext;
        }

        /// <summary>
        /// No field is set directly here: the values travel in the created event, stamped with the
        /// current UTC time, and Apply(DivisionCreatedEvent) holds the validation for them.
        /// </summary>
        public Division(Guid id, string divisionCode, string divisionName, IList<IDivisionState> divisionStates,
            byte[] version)
        {
            ApplyChange(new DivisionCreatedEvent(
                id,
                DateTimeOffset.UtcNow,
                divisionCode,
                divisionName,
                divisionStates,
                version));
        }

        public string DivisionCode { get; protected set; }
        public string DivisionName { get; protected set; }
        public Guid? MappedTo { get; protected set; }

        public void AssignNewDivisionFacility(Guid newFacilityId, byte[] version)
        {
            // Throws when the division is undefined (no settings) or mapped (settings belong to
            // another division).
            if (_vbecsFields == null || MappedTo.HasValue)
            {
                // If the division is mapped the message says "mapped"; otherwise it was undefined.
                string divisionTypeErrorMessage = MappedTo.HasValue ? "mapped" : "undefined";
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    $"Can't assign facility for {divisionTypeErrorMessage} division");
            }

            // An unchanged value returns before any event, so repeated calls with the same id
            // record nothing.
            if (_vbecsFields.NationalFacilityId == newFacilityId) return;

            // The field is updated here, before the change event is recorded.
            _vbecsFields.NationalFacilityId = newFacilityId;

            ApplyChange(new DivisionFacilityChangedEvent(Id, newFacilityId, version));
        }

        public void AssignDivisionServiceType(bool isFullService, byte[] version)
        {
            if (_vbecsFields == null || MappedTo.HasValue)
            {
                string divisionTypeErrorMessage = MappedTo.HasValue ? "mapped" : "undefined";
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    $"Can't assign service type for {divisionTypeErrorMessage} division");
            }

            if (_vbecsFields.IsFullService == isFullService) return;

            _vbecsFields.IsFullService = isFullService;

            ApplyChange(new DivisionServiceTypeChangedEvent(Id, isFullService, version));
        }

        public void AssignNewLockTimeout(int newLockTimeout, byte[] version)
        {
            if (_vbecsFields == null || MappedTo.HasValue)
            {
                string divisionTypeErrorMessage = MappedTo.HasValue ? "mapped" : "undefined";
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    $"Can't assign lock inactivity timeout type for {divisionTypeErrorMessage} division");
            }

            // The range check comes before the equality check. For example, 20 throws even on a
            // division whose stored timeout is 20, and the inner ArgumentException names
            // LockInactivityTimeout.
            if (newLockTimeout < LockInactivityTimeoutMin || newLockTimeout > LockInactivityTimeoutMax)
                throw new BusinessException(BusinessExceptionEnum.DataError, "Failed to get division: " + DivisionName,
                    new ArgumentException(
                        $"The Division's lock activity timeout must be in the valid range between {LockInactivityTimeoutMin} and {LockInactivityTimeoutMax}.",
                        nameof(_vbecsFields.LockInactivityTimeout)));

            if (_vbecsFields.LockInactivityTimeout == newLockTimeout) return;

            _vbecsFields.LockInactivityTimeout = newLockTimeout;

            ApplyChange(new DivisionLockTimeoutChangedEvent(Id, newLockTimeout, version));
        }

        /// <summary>
        /// A null endpoint turns the label printer off and leaves the stored endpoint as it was. A
        /// non-null endpoint turns it on if needed and then replaces the endpoint if it differs, so
        /// a single call can record two events: status true, then the new endpoint.
        /// </summary>
        public void ChangeLabelPrinterEndPoint(VbecsEndPoint newEndPoint, byte[] version)
        {
            if (_vbecsFields == null || MappedTo.HasValue)
            {
                string divisionTypeErrorMessage = MappedTo.HasValue ? "mapped" : "undefined";
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    $"Can't assign label printer endpoint for {divisionTypeErrorMessage} division");
            }

            if (newEndPoint == null)
            {
                // Already off, so nothing changes and no event is recorded.
                if (!_vbecsFields.LabelPrinterUseIndicator) return;

                _vbecsFields.LabelPrinterUseIndicator = false;
                ApplyChange(new DivisionLabelPrinterStatusChangedEvent(Id, false, version));
            }
            else
            {
                if (!_vbecsFields.LabelPrinterUseIndicator)
                {
                    _vbecsFields.LabelPrinterUseIndicator = true;
                    ApplyChange(new DivisionLabelPrinterStatusChangedEvent(Id, true, version));
                }

                // object.Equals handles nulls and then defers to VbecsEndPoint's Equals.
                if (Equals(_vbecsFields.LabelPrinterEndPoint, newEndPoint)) return;

                _vbecsFields.LabelPrinterEndPoint = newEndPoint;

                ApplyChange(new DivisionLabelPrinterEndPointChangedEvent(Id, newEndPoint, version));
            }
        }

        /// <summary>
        /// DST and time zone are compared separately, so one call records zero, one or two events.
        /// For example, changing only the zone records just the time-zone event.
        /// </summary>
        public void AssignTimeSettings(bool observeDts, char timeZoneId, byte[] version)
        {
            if (_vbecsFields == null || MappedTo.HasValue)
            {
                string divisionTypeErrorMessage = MappedTo.HasValue ? "mapped" : "undefined";
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    $"Can't assign time settings for {divisionTypeErrorMessage} division");
            }

            if (!Equals(_vbecsFields.ObserverDst, observeDts))
            {
                _vbecsFields.ObserverDst = observeDts;

                ApplyChange(new DivisionObserveDtsChangedEvent(Id, observeDts, version));
            }

            if (!Equals(_vbecsFields.TimeZoneId, timeZoneId))
            {
                _vbecsFields.TimeZoneId = timeZoneId;

                ApplyChange(new DivisionTimeZoneChangedChangedEvent(Id, timeZoneId, version));
            }
        }

        public void AssignAccessionArea(int newAccessionArea, byte[] version)
        {
            if (_vbecsFields == null || MappedTo.HasValue)
            {
                string divisionTypeErrorMessage = MappedTo.HasValue ? "mapped" : "undefined";
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    $"Can't assign accession area for {divisionTypeErrorMessage} division");
            }

            if (Equals(_vbecsFields.AccessionAreaId, newAccessionArea)) return;

            _vbecsFields.AccessionAreaId = newAccessionArea;

            ApplyChange(new DivisionAccessionAreaChangedEvent(Id, newAccessionArea, version));
        }

        public void AssignReportPrinter(string newReportPrinter, byte[] version)
        {
            if (_vbecsFields == null || MappedTo.HasValue)
            {
                string divisionTypeErrorMessage = MappedTo.HasValue ? "mapped" : "undefined";
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    $"Can't assign accession area for {divisionTypeErrorMessage} division");
            }

            // The comparison ignores case. Changing "PrinterA" to "printera" records nothing and
            // keeps the old casing.
            if (string.Equals(_vbecsFields.ReportPrinter, newReportPrinter, StringComparison.InvariantCultureIgnoreCase))
                return;

            _vbecsFields.ReportPrinter = newReportPrinter;

            ApplyChange(new DivisionReportPrinterChangedEvent(Id, newReportPrinter, version));
        }

        public void AssignDivisionName(string newDivisionName, byte[] version)
        {
            // Unlike the other setters, this guard throws only when the division is neither
            // defined nor mapped, so mapped divisions can be renamed. The message can therefore
            // only read "undefined".
            if (_vbecsFields == null && !MappedTo.HasValue)
            {
                string divisionTypeErrorMessage = MappedTo.HasValue ? "mapped" : "undefined";
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    $"Can't assign division name for {divisionTypeErrorMessage} division");
            }

            // A change that only alters case is ignored, as with the report printer.
            if (string.Equals(DivisionName, newDivisionName, StringComparison.InvariantCultureIgnoreCase)) return;

            DivisionName = newDivisionName;

            ApplyChange(new DivisionNameChangedEvent(Id, newDivisionName, version));
        }

        public void Undefine(byte[] version)
        {
            // Mapped ids are read before the settings are cleared, because clearing them would
            // lose the list. Each mapped division gets its own undefined event before this
            // division's event.
            _vbecsFields?.MappedDivisionIds.ForEach(d => ApplyChange(new DivisionUndefinedEvent(d, version)));
            _vbecsFields = null;
            MappedTo = null;

            ApplyChange(new DivisionUndefinedEvent(Id, version));
        }

        /// <summary>
        /// Runs the same steps as Undefine: events for the mapped divisions, then cleared settings
        /// and mapping, then this division's event.
        /// </summary>
        public void UndefineInvalid(byte[] version)
        {
            _vbecsFields?.MappedDivisionIds.ForEach(d => ApplyChange(new DivisionUndefinedEvent(d, version)));

            _vbecsFields = null;
            MappedTo = null;

            ApplyChange(new DivisionUndefinedEvent(Id, version));
        }

        /// <summary>
        /// Settings kept only for defined divisions; its presence is what the setters test.
        /// </summary>
        private class VbecsDivisionFields
        {
            /// <summary>
            /// Starts as an empty list, so Apply(DivisionMappedEvent) can add to it without a null
            /// check.
            /// </summary>
            public IList<Guid> MappedDivisionIds { get; set; } = new List<Guid>();
            public Guid NationalFacilityId { get; set; }
            public int LockInactivityTimeout { get; set; }
            public int AccessionAreaId { get; set; }
            public VbecsEndPoint LabelPrinterEndPoint { get; set; }
            public bool ObserverDst { get; set; }
            public char TimeZoneId { get; set; }
            public string ReportPrinter { get; set; }
            public bool IsFullService { get; set; }
            public bool LabelPrinterUseIndicator { get; set; }
        }

        /// <summary>
        /// Records another division mapped onto this one. Only a defined division that is not
        /// itself mapped accepts mappings, so mappings never form chains.
        /// </summary>
        private void Apply(DivisionMappedEvent e)
        {
            if (MappedTo.HasValue)
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    "Failed to get division: " + DivisionName, new InvalidOperationException("Already mapped division can't have mapped divisions to it"));;

            if (_vbecsFields == null)
                throw new BusinessException(BusinessExceptionEnum.DataError,
                "Failed to get division: " + DivisionName, new InvalidOperationException("Undefined division can't have mapped divisions to it"));;

            _vbecsFields.MappedDivisionIds.Add(e.MappedId);
        }

        /// <summary>
        /// Checks run in this order: code present, state list not empty, at most one state of each
        /// kind, exactly one kind, and then a name, which is required only for defined divisions.
        /// </summary>
        private void Apply(DivisionCreatedEvent e)
        {
            if (string.IsNullOrEmpty(e.DivisionCode))
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    "Failed to get division: " + e.DivisionName, new ArgumentException("Division code is required", nameof(e.DivisionCode)));

            // DivisionStates is never null, because the event constructor swaps null for an empty
            // list; an empty list is rejected here.
            if (e.DivisionStates.Count == 0)
                throw new BusinessException(BusinessExceptionEnum.DataError, "Failed to get division",
                    new ArgumentException("Division should be defined or mapped"));

            // SingleOrDefault throws InvalidOperationException if the list holds two states of the
            // same type.
            var mapped = e.DivisionStates.OfType<DivisionIsMapped>().SingleOrDefault();
            var defined = e.DivisionStates.OfType<DivisionIsDefined>().SingleOrDefault();

            if (defined != null && mapped != null)
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    "Failed to get division: " + e.DivisionName, new ArgumentException("Division can't be Defined in VBECS and Mapped at the same time"));;

            if (defined == null && mapped == null)
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    "Failed to get division: " + e.DivisionName, new ArgumentException("Division must be Defined or Mapped"));;

            if (mapped != null)
                MappedTo = mapped.MappedTo;

            // A mapped division may have an empty name; only a defined one needs one.
            if (defined != null && string.IsNullOrEmpty(e.DivisionName))
                throw new BusinessException(BusinessExceptionEnum.DataError,
                    "Failed to get division", new ArgumentException("Division name is required", nameof(e.DivisionName)));;

            // Identity, code, name and version are copied only after the validation above passes.
            Id = e.Id;
            DivisionCode = e.DivisionCode;
            DivisionName = e.DivisionName;
            Version = e.Version;

            if (defined != null)
            {
                _vbecsFields = new VbecsDivisionFields();

                if (defined.LockInactivityTimeout < LockInactivityTimeoutMin ||
                    defined.LockInactivityTimeout > LockInactivityTimeoutMax)
                    throw new BusinessException(BusinessExceptionEnum.DataError,
                        "Failed to get division: " + e.DivisionName, new ArgumentException(
                            $"The Division's lock activity timeout must be in the valid range between {LockInactivityTimeoutMin} and {LockInactivityTimeoutMax}.",
                            nameof(_vbecsFields.LockInactivityTimeout)));

                _vbecsFields.LockInactivityTimeout = defined.LockInactivityTimeout;
                // The printer is kept only if it exactly matches (case-sensitive) an entry from
                // CreateInstalledPrinters; otherwise null is stored. With installed {"A","B"}, "C"
                // becomes null. An empty installed list also yields null.
                _vbecsFields.ReportPrinter =
                    PrintersFactory.CreateInstalledPrinters().All(x => x != defined.ReportPrinter)
                        ? null
                        : defined.ReportPrinter;
                _vbecsFields.AccessionAreaId = defined.AccessionAreaId;
                _vbecsFields.NationalFacilityId = defined.NationalFacilityId;
                _vbecsFields.ObserverDst = defined.ObserverDst;
                _vbecsFields.TimeZoneId = defined.TimeZoneId;
                _vbecsFields.LabelPrinterEndPoint = defined.LabelPrinterEndPoint;
                _vbecsFields.IsFullService = defined.IsFullService;
                _vbecsFields.LabelPrinterUseIndicator = defined.LabelPrinterUseIndicator;
            }
        }
    }
}
