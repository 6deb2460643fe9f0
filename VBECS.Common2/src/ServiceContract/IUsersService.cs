/*
 * Declares the WCF contract for user administration. Nine command operations sync, define,
 * undefine and remap users, each returning DtoUnassigned, and UndefineUsers handles a batch by id
 * array. Queries read users, roles and principals, and a lookup finds a user Guid by logon id.
 */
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
        /// <summary>
        /// This first Handle overload keeps the default operation name. Every later overload needs
        /// its own Name, because WCF allows only one operation per name in a contract.
        /// </summary>
        [OperationContract]
        DtoUnassigned Handle(SyncVistAUserNameCommand command);
        [OperationContract(Name = "HandleSyncWithAdRecordCommand")]
        DtoUnassigned Handle(SyncWithAdRecordCommand command);
        [OperationContract(Name = "HandleAssignNewUserInitialsCommand")]
        DtoUnassigned Handle(AssignNewUserInitialsCommand command);
        [OperationContract(Name = "HandleSyncUserWithVistADataCommand")]
        DtoUnassigned Handle(SyncUserWithVistADataCommand command);
        [OperationContract(Name = "HandleChangeUserDivisionalAccessCommand")]
        DtoUnassigned Handle(ChangeUserDivisionalAccessCommand command);
        [OperationContract(Name = "HandleAssingUserWindowsMappingCommand")]
        DtoUnassigned Handle(AssingUserWindowsMappingCommand command);
        [OperationContract(Name = "HandleUndefineUserCommand")]
        DtoUnassigned Handle(UndefineUserCommand command);
        [OperationContract(Name = "HandleUndefineInvalidUserCommand")]
        DtoUnassigned Handle(UndefineInvalidUserCommand command);
        [OperationContract(Name = "HandleDefineVbecsUserCommand")]
        DtoUnassigned Handle(DefineVbecsUserCommand command);
        /// <summary>
        /// UndefineUsers takes an array of ids, so several users can be undefined in one call
        /// instead of one UndefineUserCommand each.
        /// </summary>
        [OperationContract]
        DtoUnassigned UndefineUsers(Guid[] ids);
        /// <summary>
        /// Both lists default to null, so a C# caller may omit the VistA users, the Windows
        /// principals, or both.
        /// </summary>
        [OperationContract]
        IEnumerable<UserAdministrationDto> GetUsersForAdministration(IList<VistaUserDto> vistaUsers = null, IList<PrincipalDto> windowsUsers = null);
        [OperationContract]
        UserEditDto GetUserForAdministration(Guid id, VistaUserDto vistAUser);
        [OperationContract]
        IEnumerable<UserRoleDto> GetUsersRoles();
        /// <summary>
        /// role is nullable, so null can be passed in place of a UserRoles value.
        /// </summary>
        [OperationContract]
        IEnumerable<PrincipalDto> GetVbecsUsersPrincipals(UserRoles? role);
        /// <summary>
        /// The user Guid comes back nullable inside DtoGeneric, so the response can carry null
        /// instead of an id.
        /// </summary>
        [OperationContract]
        DtoGeneric<Guid?> FindGuidUserByLogonId(String logonId);
    }
}
