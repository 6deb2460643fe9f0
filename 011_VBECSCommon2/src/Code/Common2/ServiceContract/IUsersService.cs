using System;
using System.Collections.Generic;
using System.ServiceModel;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;

namespace VBECS.Common2.ServiceContract
{
    [ServiceContract]
    public interface IUsersService : IContract
    {
        [OperationContract]
        DtoUnassigned Handle(SyncVistAUserNameCommand command);
        [OperationContract]
        DtoUnassigned Handle(SyncWithAdRecordCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssignNewUserInitialsCommand command);
        [OperationContract]
        DtoUnassigned Handle(SyncUserWithVistADataCommand command);
        [OperationContract]
        DtoUnassigned Handle(ChangeUserDivisionalAccessCommand command);
        [OperationContract]
        DtoUnassigned Handle(AssingUserWindowsMappingCommand command);
        [OperationContract]
        DtoUnassigned Handle(UndefineUserCommand command);
        [OperationContract]
        DtoUnassigned Handle(UndefineInvalidUserCommand command);
        [OperationContract]
        DtoUnassigned Handle(DefineVbecsUserCommand command);
        [OperationContract]
        DtoUnassigned UndefineUsers(Guid[] ids);
        [OperationContract]
        IEnumerable<UserAdministrationDto> GetUsersForAdministration(IList<VistaUserDto> vistaUsers = null, IList<PrincipalDto> windowsUsers = null);
        [OperationContract]
        UserEditDto GetUserForAdministration(Guid id, VistaUserDto vistAUser);
        [OperationContract]
        IEnumerable<UserRoleDto> GetUsersRoles();
        [OperationContract]
        IEnumerable<PrincipalDto> GetVbecsUsersPrincipals(UserRoles? role);
        [OperationContract]
        DtoGeneric<Guid?> FindGuidUserByLogonId(String logonId);
    }
}
