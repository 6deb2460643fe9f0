using System.Collections.Generic;
using System.ServiceModel;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;

namespace VBECS.Common2.ServiceContract
{
    [ServiceContract]
    public interface IInterfacesService : IContract
    {
        [OperationContract]
        DtoUnassigned Handle(ChangeServicePortNumberCommand command);
        [OperationContract]
        DtoUnassigned Handle(ChangeInterfaceActiveStatusCommand command);
        [OperationContract]
        DtoUnassigned Handle(ChangeInterfacesExternalFacilityCommand command);
        [OperationContract]
        DtoUnassigned Handle(ChangeInterfaceEndPointCommand command);
        [OperationContract]
        DtoUnassigned Handle(ChangeVistaBrokerEndPointCommand command);
        [OperationContract]
        DtoUnassigned Handle(ChangeServiceAlertsEmailCommand command);
        [OperationContract]
        DtoUnassigned Handle(ChangeServiceDTCCommand command);

        [OperationContract]
        DtoGeneric<bool> TestEndPointConnection(VbecsEndPointDto requestDto);
        [OperationContract]
        DtoGeneric<bool> RestartService(System.Guid ServiceId);

        [OperationContract]
        IEnumerable<InterfaceAdminDto> GetInterfaces(InterfaceRequestDto requestDto);
        [OperationContract]
        IEnumerable<ServiceAdminDto> GetServices(ServiceRequestDto requestDto);
    }
}
