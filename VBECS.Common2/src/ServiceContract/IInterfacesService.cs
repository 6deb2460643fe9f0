/*
 * Declares the WCF contract for administering interfaces and services. Seven command operations
 * change port numbers, active status, external facility, endpoints, alert email and the DTC value,
 * each returning DtoUnassigned. It also offers an endpoint connection test, a service restart by
 * id, and two queries that list interfaces and services from a request DTO.
 */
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
        /// <summary>
        /// Only this first Handle overload keeps the default operation name. The rest set distinct
        /// Names because WCF rejects duplicate operation names within one contract.
        /// </summary>
        [OperationContract]
        DtoUnassigned Handle(ChangeServicePortNumberCommand command);
        [OperationContract(Name = "HandleChangeInterfaceActiveStatusCommand")]
        DtoUnassigned Handle(ChangeInterfaceActiveStatusCommand command);
        [OperationContract(Name = "HandleChangeInterfacesExternalFacilityCommand")]
        DtoUnassigned Handle(ChangeInterfacesExternalFacilityCommand command);
        [OperationContract(Name = "HandleChangeInterfaceEndPointCommand")]
        DtoUnassigned Handle(ChangeInterfaceEndPointCommand command);
        [OperationContract(Name = "HandleChangeVistaBrokerEndPointCommand")]
        DtoUnassigned Handle(ChangeVistaBrokerEndPointCommand command);
        [OperationContract(Name = "HandleChangeServiceAlertsEmailCommand")]
        DtoUnassigned Handle(ChangeServiceAlertsEmailCommand command);
        [OperationContract(Name = "HandleChangeServiceDTCCommand")]
        DtoUnassigned Handle(ChangeServiceDTCCommand command);

        /// <summary>
        /// TestEndPointConnection and RestartService both wrap their bool in DtoGeneric, so the
        /// outcome arrives as a DTO rather than a bare value.
        /// </summary>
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
