/*
 * Declares the WCF contract for division administration. Twelve command operations change a
 * division and return DtoUnassigned. Query operations read divisions, time zones and report
 * printers, and look up inactive division ids by code. Each call stands alone, and the contract
 * holds no state shared between them.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;

namespace VBECS.Common2.ServiceContract
{
    [ServiceContract]
    public interface IDivisionsService : IContract
    {
        /// <summary>
        /// This first Handle overload keeps the default operation name. WCF needs every operation
        /// name in a contract to be unique, so each later overload sets its own Name. An overload
        /// added without one would clash with this one.
        /// </summary>
        [OperationContract]
        DtoUnassigned Handle(DefineDivisionCommand command);
        [OperationContract(Name = "HandleUndefineDivisionCommand")]
        DtoUnassigned Handle(UndefineDivisionCommand command);
        [OperationContract(Name = "HandleUndefineInvalidDivisionCommand")]
        DtoUnassigned Handle(UndefineInvalidDivisionCommand command);
        [OperationContract(Name = "HandleAssignNewDivisionFacilityCommand")]
        DtoUnassigned Handle(AssignNewDivisionFacilityCommand command);
        [OperationContract(Name = "HandleAssignDivisionServiceTypeCommand")]
        DtoUnassigned Handle(AssignDivisionServiceTypeCommand command);
        [OperationContract(Name = "HandleAssignNewLockTimeoutCommand")]
        DtoUnassigned Handle(AssignNewLockTimeoutCommand command);
        [OperationContract(Name = "HandleChangeLabelPrinterEndPointCommand")]
        DtoUnassigned Handle(ChangeLabelPrinterEndPointCommand command);
        [OperationContract(Name = "HandleAssignTimeSettingsCommand")]
        DtoUnassigned Handle(AssignTimeSettingsCommand command);
        [OperationContract(Name = "HandleAssignAccessionAreaCommand")]
        DtoUnassigned Handle(AssignAccessionAreaCommand command);
        [OperationContract(Name = "HandleAssignReportPrinterCommand")]
        DtoUnassigned Handle(AssignReportPrinterCommand command);
        [OperationContract(Name = "HandleAssignOrdersMappingCommand")]
        DtoUnassigned Handle(AssignOrdersMappingCommand command);
        [OperationContract(Name = "HandleSyncDivisionWithVistADataCommand")]
        DtoUnassigned Handle(SyncDivisionWithVistADataCommand command);
        /// <summary>
        /// vistaDivisions defaults to null, so a C# caller of this interface may leave it out.
        /// GetDivisionsForAdmin takes the same optional list.
        /// </summary>
        [OperationContract]
        AdminDivisionDto GetDivisionForAdministration(Guid id, IList<VistaDivisionDto> vistaDivisions = null);
        [OperationContract]
        IEnumerable<AdminDivisionDto> GetDivisionsForAdmin(IList<VistaDivisionDto> vistaDivisions = null);
        [OperationContract]
        IEnumerable<TimeZoneDto> GetTimeZones();
        /// <summary>
        /// The printer names come back as a string sequence wrapped in DtoGeneric rather than as a
        /// bare IEnumerable.
        /// </summary>
        [OperationContract]
        DtoGeneric<IEnumerable<String>> GetReportPrinters();
        /// <summary>
        /// Both lookups take a division code and return a nullable Guid inside DtoGeneric, so the
        /// response can hold null as well as an id.
        /// </summary>
        [OperationContract]
        DtoGeneric<Guid?> FindInactiveDivisionIdByCode(String divisionCode);
        [OperationContract]
        DtoGeneric<Guid?> FindInactiveMappedDivisionIdByCode(String divisionCode);
    }
}
