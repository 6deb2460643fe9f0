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
        [OperationContract]
        DtoUnassigned Handle(DefineDivisionCommand command);
        [OperationContract]
        DtoUnassigned Handle(UndefineDivisionCommand command);
        [OperationContract]
        DtoUnassigned Handle(UndefineInvalidDivisionCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssignNewDivisionFacilityCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssignDivisionServiceTypeCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssignNewLockTimeoutCommand command);
        [OperationContract]
        DtoUnassigned Handle(ChangeLabelPrinterEndPointCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssignTimeSettingsCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssignAccessionAreaCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssignReportPrinterCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssignOrdersMappingCommand command);
        [OperationContract]
        DtoUnassigned Handle(SyncDivisionWithVistADataCommand command);
        [OperationContract]
        AdminDivisionDto GetDivisionForAdministration(Guid id, IList<VistaDivisionDto> vistaDivisions = null);
        [OperationContract]
        IEnumerable<AdminDivisionDto> GetDivisionsForAdmin(IList<VistaDivisionDto> vistaDivisions = null);
        [OperationContract]
        IEnumerable<TimeZoneDto> GetTimeZones();
        [OperationContract]
        DtoGeneric<IEnumerable<String>> GetReportPrinters();
        [OperationContract]
        DtoGeneric<Guid?> FindInactiveDivisionIdByCode(String divisionCode);
        [OperationContract]
        DtoGeneric<Guid?> FindInactiveMappedDivisionIdByCode(String divisionCode);
    }
}
