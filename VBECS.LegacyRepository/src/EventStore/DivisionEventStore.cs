/*
 * Stores division events as rows in the legacy division tables through stored procedures, and
 * rebuilds a division's events from those rows. Save first runs an optimistic version check, then
 * branches on the event's concrete type: most branches load the current division row, change one
 * field and write the whole row back through update_division_core_data, while mapping events
 * insert or update mapped-division rows instead. Get reads the active rows and builds a synthetic
 * event list: one DivisionCreatedEvent plus a DivisionMappedEvent for each active mapped division
 * that points at the division. The only state held between calls is the set of division ids whose
 * version has already been checked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using renrelio.vbecs.Common;
using renrelio.vbecs.Common.StrRes.OtherMsg;
using Microsoft.Practices.ObjectBuilder2;
using VBECS.Common2.Message;
using VBECS.CQRS.Events;
using VBECS.Domain;
using VBECS.Domain.DomainModels.Division;
using VBECS.Domain.Entities;
using VBECS.Domain.Events;
using VBECS.LegacyRepository.Entity;
using VBECS.RepositoryDomain.Entities;
using VBECS.RepositoryDomain.Interfaces;
using VBECS.Shared.Contracts;

namespace VBECS.LegacyRepository.EventStore
{
    /// <summary>
    /// Implements IEvent storage for divisions with two kinds of rows: VBECS divisions (full
    /// configuration) and mapped divisions, which carry only their own code and the code of the
    /// VBECS division they map to.
    /// </summary>
    internal class DivisionEventStore : IEventStore
    {
        /// <summary>
        /// Used to write label printer endpoint changes and to read the endpoint when rebuilding a
        /// defined division in Get.
        /// </summary>
        private readonly IVbecsEndPointRepository _vbecsEndPointRepository;
        /// <summary>
        /// Ids whose expected version has already been compared; it lives as long as this instance,
        /// so each division is checked at most once per store instance.
        /// </summary>
        private readonly HashSet<Guid> _checkedDivisions = new HashSet<Guid>();

        /// <summary>
        /// A null repository is refused at construction so that later endpoint reads and writes
        /// never need a null check.
        /// </summary>
        public DivisionEventStore(IVbecsEndPointRepository vbecsEndPointRepository)
        {
            if (vbecsEndPointRepository == null)
                throw new ArgumentNullException(nameof(vbecsEndPointRepository));

            _vbecsEndPointRepository = vbecsEndPointRepository;
        }

        public void Save(IEvent @event)
        {
            // The version check runs before any branch, so a stale event is refused before
            // anything is written.
            check_expected_version(@event);

            // Each branch handles one event type; an event type not listed below passes the
            // version check and then returns without writing anything.
            var divisionCreatedEvent = @event as DivisionCreatedEvent;
            if (divisionCreatedEvent != null)
            {
                // Creation must carry exactly one state; an event with zero states, or with both a
                // mapped and a defined state, falls to the final else and is refused.
                if (divisionCreatedEvent.DivisionStates.Count == 1 &&
                    divisionCreatedEvent.DivisionStates[0] is DivisionIsMapped)
                {
                    // MappedTo holds the target division's Guid, but the mapped row stores the
                    // target's DivisionCode, so the target is looked up first to get its code.
                    var mappingInstitution = VbecsDivisionFinder.Single(((DivisionIsMapped) divisionCreatedEvent.DivisionStates[0]).MappedTo);
                    var mappedDivision = VbecsDivisionFinder.FindMappedDivisionByGuid(divisionCreatedEvent.Id);
                    // An earlier unmap leaves the row in place as inactive, so re-creating the
                    // same id reactivates and repoints that row instead of inserting a duplicate.
                    if (mappedDivision == null)
                    {
                        insert_mapped_division(divisionCreatedEvent.Id, divisionCreatedEvent.DivisionCode, mappingInstitution.DivisionCode);
                    }
                    else
                    {
                        mappedDivision.IsActive = true;
                        mappedDivision.MappedTo = mappingInstitution.DivisionCode;
                        update_mapped_division(mappedDivision);
                    }
                }
                else if (divisionCreatedEvent.DivisionStates.Count == 1 &&
                         divisionCreatedEvent.DivisionStates[0] is DivisionIsDefined)
                {
                    var divisionState = (DivisionIsDefined) divisionCreatedEvent.DivisionStates[0];
                    var division = VbecsDivisionFinder.SingleOrDefault(@event.Id); // Ok to be null if activeing VbecsDivision
                    // With no existing row a new one is inserted; otherwise every field from the
                    // event overwrites the stored row and the row is made active again.
                    if (division == null)
                    {
                        insert_vbecs_division(@event.Id, divisionCreatedEvent.DivisionCode,
                            divisionCreatedEvent.DivisionName,
                            divisionState.ReportPrinter, divisionState.NationalFacilityId,
                            divisionState.LockInactivityTimeout, divisionState.AccessionAreaId,
                            divisionState.ObserverDst, divisionState.TimeZoneId, divisionState.IsFullService);
                    }
                    else
                    {
                        division.IsActive = true;
                        division.DivisionCode = divisionCreatedEvent.DivisionCode;
                        division.DivisionName = divisionCreatedEvent.DivisionName;
                        division.ReportPrinter = divisionState.ReportPrinter;
                        division.NationalFacilityId = divisionState.NationalFacilityId;
                        division.LockInactivityTimeout = divisionState.LockInactivityTimeout;
                        division.AccessionAreaId = divisionState.AccessionAreaId;
                        division.ObserverDst = divisionState.ObserverDst;
                        division.TimeZoneId = divisionState.TimeZoneId;
                        division.IsFullService = divisionState.IsFullService;
                        update_division_core_data(division);
                    }
                }
                else
                {
                    throw new BusinessException(BusinessExceptionEnum.BusinessRuleException, "Such division defining not supported");
                }
            }
            else if (@event is DivisionFacilityChangedEvent)
            {
                // Single is used here, so the division row is expected to exist; the whole row is
                // written back with only the facility id changed.
                var item = VbecsDivisionFinder.Single(@event.Id);
                var nationalFacilityId = ((DivisionFacilityChangedEvent) @event).NewFacilityId;
                item.NationalFacilityId = nationalFacilityId;
                update_division_core_data(item);
            }
            else if (@event is DivisionServiceTypeChangedEvent)
            {
                var item = VbecsDivisionFinder.Single(@event.Id);
                var newIsFullService = ((DivisionServiceTypeChangedEvent) @event).IsFullService;
                // The service type change is refused while the stored procedure reports any unit
                // in this division not in a final status; the check runs before the field is
                // changed, so nothing is written on refusal.
                if (is_blood_unit_not_in_final_status(item.DivisionCode))
                {
                    throw new BusinessException(BusinessExceptionEnum.BusinessRuleException,
                        $@"Not all units are in a final status within {item.DivisionName}. The Service Type cannot be configured until all units are in a final status.");
                }
                item.IsFullService = newIsFullService;
                update_division_core_data(item);
            }
            else if (@event is DivisionLockTimeoutChangedEvent)
            {
                var item = VbecsDivisionFinder.Single(@event.Id);
                var newLocktimout = ((DivisionLockTimeoutChangedEvent) @event).NewLocktimout;
                item.LockInactivityTimeout = newLocktimout;
                update_division_core_data(item);
            }
            else if (@event is DivisionLabelPrinterStatusChangedEvent)
            {
                // Changes only the use flag; the endpoint itself is written by the separate
                // endpoint event below.
                var item = VbecsDivisionFinder.Single(@event.Id);
                var newIsEnabled = ((DivisionLabelPrinterStatusChangedEvent) @event).IsEnabled;
                item.LabelPrinterUseIndicator = newIsEnabled;
                update_division_core_data(item);
            }
            else if (@event is DivisionLabelPrinterEndPointChangedEvent)
            {
                var item = VbecsDivisionFinder.Single(@event.Id);
                var newLabelPrinterEndPoint = ((DivisionLabelPrinterEndPointChangedEvent) @event).NewLabelPrinterEndPoint;
                // Only the endpoint record is updated, keyed by the division's existing
                // LabelPrinterEndPointId; the division row itself is not rewritten.
                _vbecsEndPointRepository.Update(newLabelPrinterEndPoint, item.LabelPrinterEndPointId);
            }
            else if (@event is DivisionObserveDtsChangedEvent)
            {
                var item = VbecsDivisionFinder.Single(@event.Id);
                var observeDst = ((DivisionObserveDtsChangedEvent) @event).NewObserveDts;
                item.ObserverDst = observeDst;
                update_division_core_data(item);
            }
            else if (@event is DivisionTimeZoneChangedChangedEvent)
            {
                var item = VbecsDivisionFinder.Single(@event.Id);
                var newTimeZone = ((DivisionTimeZoneChangedChangedEvent) @event).NewTimeZoneId;
                item.TimeZoneId = newTimeZone;
                update_division_core_data(item);
            }
            else if (@event is DivisionAccessionAreaChangedEvent)
            {
                var item = VbecsDivisionFinder.Single(@event.Id);
                var newAccessionArea = ((DivisionAccessionAreaChangedEvent) @event).NewAccessionArea;
                item.AccessionAreaId = newAccessionArea;
                update_division_core_data(item);
            }
            else if (@event is DivisionReportPrinterChangedEvent)
            {
                var item = VbecsDivisionFinder.Single(@event.Id);
                var newReportPrinter = ((DivisionReportPrinterChangedEvent) @event).NewReportPrinter;
                item.ReportPrinter = newReportPrinter;
                update_division_core_data(item);
            }
            else if (@event is DivisionNameChangedEvent)
            {
                // If the id belongs to a mapped division the event is ignored without error.
                if (VbecsDivisionFinder.FindMappedDivisionByGuid(@event.Id) != null)
                    return; // mapped divisions have no names
                var item = VbecsDivisionFinder.Single(@event.Id);
                // A name change also marks the division active, so renaming an inactive division
                // reactivates it.
                item.IsActive = true;
                item.DivisionName = ((DivisionNameChangedEvent) @event).NewDivisionName;
                update_division_core_data(item);
            }
            else if (@event is DivisionUnmappedEvent)
            {
                // Unmapping needs an existing mapped row; it is marked inactive rather than
                // deleted, which lets a later creation event reactivate it.
                var mappedDivision = VbecsDivisionFinder.FindMappedDivisionByGuid(@event.Id);
                if (mappedDivision == null)
                    throw new BusinessException(BusinessExceptionEnum.BusinessRuleException,
                        $@"No VBECS division was found by provided Guid [{@event.Id}]");
                mappedDivision.IsActive = false;
                update_mapped_division(mappedDivision);
            }
            else if (@event is DivisionReActivatedEvent)
            {
                var division = VbecsDivisionFinder.Single(@event.Id);
                division.IsActive = true;
                update_division_core_data(division);
            }
            else if (@event is DivisionDeActivatedEvent)
            {
                var item = VbecsDivisionFinder.Single(@event.Id);
                item.IsActive = false;
                update_division_core_data(item);
            }
            else if (@event is DivisionUndefinedEvent)
            {
                // The id is tried as a VBECS division first and only then as a mapped division;
                // either row is deactivated, and the event is refused only when neither exists.
                var division = VbecsDivisionFinder.SingleOrDefault(@event.Id);
                if (division != null)
                {
                    division.IsActive = false;
                    update_division_core_data(division);
                }
                else
                {
                    var mappedDivision = VbecsDivisionFinder.FindMappedDivisionByGuid(@event.Id);
                    if (mappedDivision == null)
                        throw new BusinessException(BusinessExceptionEnum.BusinessRuleException,
                            $@"No VBECS division was found by provided Guid [{@event.Id}]");
                    mappedDivision.IsActive = false;
                    update_mapped_division(mappedDivision);
                }
            }
        }

        /// <summary>
        /// The first event of a VBECS division that carries a version (the one the caller read) is refused when the
        /// division has changed since
        /// </summary>
        private void check_expected_version(IEvent @event)
        {
            // Events with no version or an empty version skip the check, and HashSet.Add returns
            // false for an id already seen, so only the first versioned event per id reaches the
            // database lookup.
            if (@event.Version == null || @event.Version.Length == 0 || !_checkedDivisions.Add(@event.Id))
                return;

            // When no VBECS division exists for the id, such as a mapped or not yet created
            // division, the check passes; otherwise the stored row version must match the event's
            // bytes exactly.
            var division = VbecsDivisionFinder.SingleOrDefault(@event.Id);
            if (division != null && !division.RowVersion.SequenceEqual(@event.Version))
                throw new BusinessException(BusinessExceptionEnum.BusinessRuleException,
                    $"The division {division.DivisionName} was changed by another user. Refresh it and try again.");
        }

        /// <summary>
        /// Copies a national supplier into a division-specific local supplier in two steps: an
        /// address row is inserted under a new Guid, then the local supplier row that references
        /// that Guid. The address must go in first because the supplier row points to it.
        /// </summary>
        private void insert_local_supplier(string divisionCode, Supplier nationalSupplier, Guid localSupplierId)
        {
            var addressGuid = Guid.NewGuid();

            var addressParameters = new[]
            {
                StoredProcedure.MakeParameter("AddressGuid", addressGuid, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("AddressLine1", nationalSupplier.Address.AddressLine1, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("AddressLine2", nationalSupplier.Address.AddressLine2, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("AddressLine3", nationalSupplier.Address.AddressLine3, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("AddressCity", nationalSupplier.Address.City, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("AddressZipCode", nationalSupplier.Address.ZipCode, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("StateCode", nationalSupplier.Address.StateCode, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("LastUpdateUser", Environment.UserName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("LastUpdateFunctionId", 66, SqlDbType.Int),
                StoredProcedure.MakeParameter("LastUpdateDate", DateTime.UtcNow, SqlDbType.DateTime)
            };

            try
            {
                var appDataAccess = new StoredProcedure();
                appDataAccess.GetBoolReturnValue("dbo.spInsertAddress", addressParameters);
            }
            catch (UniqueDatabaseConstraintViolatedException xcp)
            {
                // Unique-constraint violations are passed through
                // add_unique_constraint_violation_info; any other exception propagates unchanged.
                throw add_unique_constraint_violation_info(xcp);
            }

            var localSupplierParameters = new[]
            {
                StoredProcedure.MakeParameter("LocalSupplierGuid", localSupplierId, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("AddressGuid", addressGuid, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("FacilityGuid", nationalSupplier.Id, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("CollectionIndicator", nationalSupplier.IsCollectionFacility, SqlDbType.Bit),
                StoredProcedure.MakeParameter("DivisionCode", divisionCode, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("FacilityName", nationalSupplier.FacilityName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("FacilityPrefix", nationalSupplier.FacilityPrefix, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("FaxNumber", nationalSupplier.FaxNumber, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("FdaRegistrationNumber", nationalSupplier.FdaRegistrationNumber, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("IccbbaRegistrationNumber",
                    nationalSupplier.IccbbaRegistrationNumber, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("LabelUnitIdTrimIndicator",
                    nationalSupplier.LabelUnitIdTrimIndicator, SqlDbType.Bit),
                StoredProcedure.MakeParameter("TestingIndicator", nationalSupplier.TestingIndicator, SqlDbType.Bit),
                StoredProcedure.MakeParameter("PhoneNumber", nationalSupplier.PhoneNumber, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("RecordStatusCode",
                    Utility.GetRecordStatusCodeCharFromEnum(RecordStatusCode.Active),
                    SqlDbType.Char),
                StoredProcedure.MakeParameter("LastUpdateUser", Environment.UserName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("LastUpdateFunctionId", 66, SqlDbType.Int),
                StoredProcedure.MakeParameter("LastUpdateDate", DateTime.UtcNow, SqlDbType.DateTime)
            };

            try
            {
                var appDataAccess = new StoredProcedure();
                appDataAccess.GetBoolReturnValue("dbo.spInsertLocalSupplier",
                    localSupplierParameters);
            }
            catch (UniqueDatabaseConstraintViolatedException xcp)
            {
                throw add_unique_constraint_violation_info(xcp);
            }
        }

        /// <summary>
        /// Inserts a new VBECS division row, creating a local supplier afterwards when the
        /// facility's supplier record is inactive.
        /// </summary>
        private void insert_vbecs_division(Guid id, string divisionCode,
            string divisionName,
            string reportPrinter, Guid nationalFacilityId,
            int lockInactivityTimeout,
            int accessionAreaId, bool observerDst, char timeZoneId, bool isFullService)
        {
            // The supplier is found by facility id and division code; without one the division
            // cannot be inserted, so nothing is written.
            var nationalSupplier = SupplierFinder.SingleOrDefault(nationalFacilityId, divisionCode);
            if (nationalSupplier == null)
                throw new BusinessException(BusinessExceptionEnum.BusinessRuleException,
                    "No Local supplier or National Facility is found");

            // An inactive supplier gets a fresh Guid that is used both as the division's
            // LocalSupplierGuid and as the id of the local supplier inserted after the division;
            // an active supplier's own Id is used directly and nothing extra is inserted.
            var localSupplierId = nationalSupplier.RecordStatusCode == RecordStatusCode.Inactive
                ? Guid.NewGuid()
                : nationalSupplier.Id;

            var vbecsDivisionParameters = new[]
            {
                StoredProcedure.MakeParameter("DivisionCode", divisionCode, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("DivisionName", divisionName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("DivisionGuid", id, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("FacilityGuid", nationalFacilityId, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("LocalSupplierGuid", localSupplierId, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("AccessionAreaId", accessionAreaId, SqlDbType.Int),
                StoredProcedure.MakeParameter("ServiceTypeIndicator", isFullService, SqlDbType.Bit),
                // added for new labeler.  Always false until the division is created.  Turn it on as part of 'go live'
                StoredProcedure.MakeParameter("LabelPrinterUseIndicator",
                    false, SqlDbType.Bit),
                StoredProcedure.MakeParameter("PrinterName", reportPrinter, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("TimeZoneId", timeZoneId, SqlDbType.Char),
                StoredProcedure.MakeParameter("DaylightSavingsTypeId", observerDst ? 2 : 1, SqlDbType.SmallInt),
                StoredProcedure.MakeParameter("LockInactivityTimeoutMin", lockInactivityTimeout,
                    SqlDbType.Int),
   
                StoredProcedure.MakeParameter("RecordStatusCode",
                    Utility.GetRecordStatusCodeCharFromBoolean(true), SqlDbType.Char),

                //stored procedure for VbecsDivisionList.AddAsDefinedItem() was(dbo.spInsertVamcDivisionBase) missing "@labelprinterendpointtype" is
                StoredProcedure.MakeParameter("@labelprinterendpointtype",
                    VbecsEndPointAddressTypeEnum.None.ToString(), SqlDbType.VarChar),
                StoredProcedure.MakeParameter("InvoiceTemplateText",
                    StDbNullConvert.From(MUC02.DefaultDivisionInvoiceText().ResString), SqlDbType.VarChar),

                StoredProcedure.MakeParameter("LastUpdateUser", Environment.UserName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("LastUpdateFunctionId", 66, SqlDbType.Int),
                StoredProcedure.MakeParameter("LastUpdateDate", DateTime.UtcNow, SqlDbType.DateTime)
            };

            try
            {
                var appDataAccess = new StoredProcedure();
                appDataAccess.GetBoolReturnValue("dbo.spInsertVamcDivisionBase",
                    vbecsDivisionParameters);
            }
            catch (UniqueDatabaseConstraintViolatedException xcp)
            {
                throw add_unique_constraint_violation_info(xcp);
            }
            // The local supplier is inserted only after the division row succeeds, using the same
            // Guid passed above as LocalSupplierGuid.
            if (nationalSupplier.RecordStatusCode == RecordStatusCode.Inactive)
            {
                insert_local_supplier(divisionCode, nationalSupplier, localSupplierId);
            }
        }

        /// <summary>
        /// Returns the stored procedure's boolean for the division code; true means at least one
        /// unit is not in a final status, which Save treats as a refusal.
        /// </summary>
        private static bool is_blood_unit_not_in_final_status(string divisionCode)
        {
            var spParameters = new[]
            {
                new SqlParameter("@divisioncode", SqlDbType.VarChar) {Value = divisionCode}
            };
            var appDataAccess = new StoredProcedure();

            return appDataAccess.GetBoolReturnValue("dbo.spIsBloodUnitNotInFinalStatus", spParameters);
        }

        /// <summary>
        /// Inserts an active mapped-division row: the mapped division's own code goes in as the
        /// institution code and the target VBECS division's code as the division code.
        /// </summary>
        private void insert_mapped_division(Guid id, string mappedDivisionCode, string mappedToCode)
        {
            var array = new[]
            {
                StoredProcedure.MakeParameter("@associatedinstitutionguid", id, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("@institutiondivisioncode", mappedDivisionCode, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@divisioncode", mappedToCode, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@recordstatuscode", Utility.GetRecordStatusCodeCharFromBoolean(true), SqlDbType.Char),
                StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@lastupdatefunctionid", 66, SqlDbType.Int),
                StoredProcedure.MakeParameter("@lastupdatedate", DateTime.UtcNow, SqlDbType.DateTime)
            };

            try
            {
                var appDataAccess = new StoredProcedure();
                appDataAccess.GetBoolReturnValue("dbo.spInsertAssociatedInstitution", array);
            }
            catch (UniqueDatabaseConstraintViolatedException xcp)
            {
                throw add_unique_constraint_violation_info(xcp);
            }
        }

        /// <summary>
        /// Writes back the mapped row's target code and active flag, passing the row version read
        /// by the finder along to the stored procedure; a null item is refused before any
        /// parameters are built.
        /// </summary>
        private void update_mapped_division(MappedDivision item)
        {
            if (item == null)
                throw new BusinessException(BusinessExceptionEnum.BusinessRuleException, @"Can't update division",
                    new ArgumentException(@"item"));
            var array = new[]
            {
                StoredProcedure.MakeParameter("@associatedinstitutionguid", item.Id, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("@institutiondivisioncode", item.DivisionCode, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@divisioncode", item.MappedTo, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@recordstatuscode", Utility.GetRecordStatusCodeCharFromBoolean(item.IsActive), SqlDbType.Char),
                StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@lastupdatefunctionid", 66, SqlDbType.Int),
                StoredProcedure.MakeParameter("@lastupdatedate", DateTime.UtcNow, SqlDbType.DateTime),
                StoredProcedure.MakeParameter("@rowversion", item.RowVersion, SqlDbType.Binary)
            };

            try
            {
                var appDataAccess = new StoredProcedure();
                appDataAccess.GetBoolReturnValue("dbo.spUpdateAssociatedInstitution", array);
            }
            catch (UniqueDatabaseConstraintViolatedException xcp)
            {
                throw add_unique_constraint_violation_info(xcp);
            }
        }

        /// <summary>
        /// Writes every column of a VBECS division from the given item, so callers must load the
        /// current row, change the fields they need and pass the whole item; any field left at a
        /// default would be written as that default.
        /// </summary>
        private void update_division_core_data(VbecsDivision item)
        {
            if (item == null)
                throw new BusinessException(BusinessExceptionEnum.BusinessRuleException,
                    @"Can't update division",
                    new ArgumentException(@"item"));

            // The same supplier lookup as on insert runs on every update, so a division whose
            // supplier record is inactive gets a new local supplier created on each update.
            var nationalSupplier = SupplierFinder.SingleOrDefault(item.NationalFacilityId, item.DivisionCode);
            if (nationalSupplier == null)
                throw new BusinessException(BusinessExceptionEnum.BusinessRuleException,
                    "No Local supplier or National Facility is found");

            var localSupplierId = nationalSupplier.RecordStatusCode == RecordStatusCode.Inactive
                ? Guid.NewGuid()
                : nationalSupplier.Id;

            var vbecsDivisionParameters = new[]
            {
                StoredProcedure.MakeParameter("DivisionCode", item.DivisionCode, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("DivisionName", item.DivisionName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("DivisionGuid", item.Id, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("FacilityGuid", item.NationalFacilityId, SqlDbType.UniqueIdentifier),
                StoredProcedure.MakeParameter("LocalSupplierGuid", localSupplierId, SqlDbType.UniqueIdentifier),

                StoredProcedure.MakeParameter("AccessionAreaId", item.AccessionAreaId, SqlDbType.Int),
                StoredProcedure.MakeParameter("ServiceTypeIndicator", item.IsFullService, SqlDbType.Bit),
                StoredProcedure.MakeParameter("LabelPrinterUseIndicator",
                    item.LabelPrinterUseIndicator, SqlDbType.Bit), // added for new labeler
                StoredProcedure.MakeParameter("PrinterName", item.ReportPrinter, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("TimeZoneId", item.TimeZoneId, SqlDbType.Char),
                StoredProcedure.MakeParameter("DaylightSavingsTypeId", item.ObserverDst ? 2 : 1, SqlDbType.SmallInt),
                StoredProcedure.MakeParameter("LockInactivityTimeoutMin", item.LockInactivityTimeout,
                    SqlDbType.Int),
                StoredProcedure.MakeParameter("RecordStatusCode", Utility.GetRecordStatusCodeCharFromBoolean(item.IsActive), SqlDbType.Char),
                StoredProcedure.MakeParameter("LabelPrinterEndPointId", item.LabelPrinterEndPointId, SqlDbType.Int),
                StoredProcedure.MakeParameter("LastUpdateUser", Environment.UserName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("LastUpdateFunctionId", 66, SqlDbType.Int),
                StoredProcedure.MakeParameter("LastUpdateDate", DateTime.UtcNow, SqlDbType.DateTime),
                StoredProcedure.MakeParameter("RowVersion", item.RowVersion, SqlDbType.Binary)
            };

            try
            {
                var appDataAccess = new StoredProcedure();
                appDataAccess.GetBoolReturnValue("dbo.spUpdateVamcDivisionBase", vbecsDivisionParameters);
            }
            catch (UniqueDatabaseConstraintViolatedException xcp)
            {
                throw add_unique_constraint_violation_info(xcp);
            }

            // As in insert_vbecs_division, the local supplier is inserted only after the division
            // update succeeds, with the same Guid already written as LocalSupplierGuid.
            if (nationalSupplier.RecordStatusCode == RecordStatusCode.Inactive)
            {
                insert_local_supplier(item.DivisionCode, nationalSupplier, localSupplierId);
            }
        }

        private static Exception add_unique_constraint_violation_info(UniqueDatabaseConstraintViolatedException xcp)
        {
            return xcp;
        }

        /// <summary>
        /// Rebuilds events from current rows rather than from stored events, so fromVersion is not
        /// used and the result always starts with a creation event timestamped now.
        /// </summary>
        public IEnumerable<IEvent> Get(Guid aggregateId, int fromVersion)
        {
            // Only active rows are loaded, so an inactive or unknown id yields an empty list,
            // which callers see as no aggregate.
            var vbecsDivisions =
                VbecsDivisionFinder.FindVbecsDivisions()
                    .ToList()
                    .Where(x => x.IsActive)
                    .ToList();

            var mappedDivsions = VbecsDivisionFinder.FindMappedDivisions().Where(x => x.IsActive).ToList();
            var staticDivision = vbecsDivisions.SingleOrDefault(d => d.Id == aggregateId);
            var mappedDivision = mappedDivsions.SingleOrDefault(x => x.Id == aggregateId);

            if (staticDivision == null && mappedDivision == null)
                return new List<IEvent>();

            string divisionCode = null;
            string divisionName = null;
            List<IDivisionState> states = new List<IDivisionState>();
            // A mapped division contributes a DivisionIsMapped state holding the target's Guid,
            // found by code among active VBECS divisions; Single requires exactly one active
            // division with that code.
            if (mappedDivision != null)
            {
                divisionCode = mappedDivision.DivisionCode;
                states.Add(new DivisionIsMapped(vbecsDivisions.Single(y => y.DivisionCode == mappedDivision.MappedTo).Id));
            }
            // When the id is both mapped and defined, this block runs second, so the VBECS
            // division's code replaces the mapped code and the states list ends up with two
            // entries.
            if (staticDivision != null)
            {
                divisionCode = staticDivision.DivisionCode;
                divisionName = staticDivision.DivisionName;
                // The label printer endpoint is read from the endpoint repository by id, since the
                // division row stores only the endpoint id.
                states.Add(new DivisionIsDefined(staticDivision.ReportPrinter, staticDivision.NationalFacilityId,
                    staticDivision.LockInactivityTimeout,
                    staticDivision.AccessionAreaId, _vbecsEndPointRepository.GetById(staticDivision.LabelPrinterEndPointId),
                    staticDivision.ObserverDst, staticDivision.TimeZoneId, staticDivision.IsFullService, staticDivision.LabelPrinterUseIndicator));
            }

            var events = new List<IEvent>
            {
                new DivisionCreatedEvent(aggregateId, DateTimeOffset.UtcNow, divisionCode, divisionName, states)
            };
            // For a defined division, each active mapped division whose target code matches this
            // division's code, ignoring case, adds one DivisionMappedEvent carrying the mapped
            // division's id.
            if (staticDivision != null)
            {
                mappedDivsions
                    .Where(x => string.Equals(x.MappedTo, staticDivision.DivisionCode, StringComparison.InvariantCultureIgnoreCase))
                    .ForEach(x => events.Add(new DivisionMappedEvent(aggregateId, x.Id)));
            }
            return events;
        }
    }
}
