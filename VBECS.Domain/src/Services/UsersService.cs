/*
 * Handles user-management commands and queries. Each command handler loads the User aggregate from
 * the domain session by the command's id, calls one domain method with the command's
 * ExpectedVersion, and returns an empty DtoUnassigned. DefineVbecsUserCommand is the exception: it
 * creates a new aggregate and adds it to the session instead. Read methods pass straight through
 * to the user and role repositories and return their DTOs unchanged. Nothing in this class commits
 * the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using Unity;
using VBECS.Domain.AppServices;
using VBECS.Domain.Service;
using VBECS.Domain.RepositoryContracts;
using VBECS.Common2;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.CQRS.Domain;
using VBECS.Domain.DomainModels.User;
using VBECS.Common2.Dto.VistALink;

namespace VBECS.Domain.Services
{
    public class UsersService : ServiceBase, IUsersService 
    {
        private readonly IVbecsUserRepository _userRepository;
        private readonly IVbecsUserRolesRepository _userRolesRepository;
        private readonly ISession _domainSession;

        public DtoUnassigned Handle(SyncVistAUserNameCommand command)
        {
            // ExpectedVersion is handed to the aggregate, which is where any stale-version check
            // would happen; this handler does not compare versions itself.
            var user = _domainSession.Get<User>(command.Id);
            user.SyncVistAUserName(command.VistAUserName, command.ExpectedVersion);

            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(SyncWithAdRecordCommand command)
        {
            var user = _domainSession.Get<User>(command.Id);
            user.SyncWithAdRecord(command.AdUserEmail, command.AdUserName, command.ExpectedVersion);

            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(AssignNewUserInitialsCommand command)
        {
            var user = _domainSession.Get<User>(command.Id);
            user.AssignNewUserInitials(command.NewUserInitials, command.ExpectedVersion);

            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(SyncUserWithVistADataCommand command)
        {
            var user = _domainSession.Get<User>(command.Id);
            
            user.SyncWithVistAData(command.VistAUserDuz, command.VistAUserName, command.VistAUserDivisions, 
                command.ExpectedVersion);

            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(ChangeUserDivisionalAccessCommand command)
        {
            var user = _domainSession.Get<User>(command.Id);

            // ToList runs the whole projection before ChangeDivisionalAccess is called. As a
            // result, one entry without a DivisionId aborts the command with an
            // ApplicationException before the user is touched.
            user.ChangeDivisionalAccess(command.ChangedDivisionRoles.Select(x =>
            {
                if (x.DivisionId == null)
                {
                    throw new ApplicationException(
                        "Invalid command. Can't process user's role change without Division Guid.");
                }
                // .Value cannot throw here because a null DivisionId was rejected just above.
                return new VBECS.Domain.DomainModels.User.UserDivisionRoleChange(x.RoleId, x.DivisionId.Value, x.DivisionCode, x.OriginalRoleId);
            }).ToList(), command.ExpectedVersion);
            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(AssingUserWindowsMappingCommand command)
        {
            var user = _domainSession.Get<User>(command.Id);
            user.MapToWindowsUser(command.LogonId, command.VbecsUserName, command.UserEmail,
                command.ExpectedVersion);

            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(UndefineUserCommand command)
        {
            var user = _domainSession.Get<User>(command.Id);

            user.Undefine(command.ExpectedVersion);

            return new DtoUnassigned();
        }
        public DtoUnassigned Handle(UndefineInvalidUserCommand command)
        {
            var user = _domainSession.Get<User>(command.Id);

            user.UndefineInvalid(command.ExpectedVersion);

            return new DtoUnassigned();
        }

        public DtoUnassigned Handle(DefineVbecsUserCommand command)
        {
            // Unlike the other handlers, this builds a new aggregate with command.Id as its id. It
            // takes the name and Duz from the VistA user, the logon name and name from the Windows
            // user, and the override initials and email as given.
            var user = new User(command.Id, command.VistaUser.Name, command.VistaUser.Duz, command.OverrideInitials,
                command.WindowsUser.LogonName, command.WindowsUser.Name, command.OverrideEmail, null);
            _domainSession.Add(user);
            return new DtoUnassigned();
        }

        public UsersService(IRequestContext requestContext, IUnityContainer container, 
            IVbecsUserRepository userRepository, IVbecsUserRolesRepository userRolesRepository, ISession domainSession)
            : base(requestContext, container)
        {
            _userRepository = userRepository;
            _userRolesRepository = userRolesRepository;
            _domainSession = domainSession;
        }

        public DtoUnassigned UndefineUsers(Guid[] ids)
        {
            // A null array is treated as nothing to do and still returns an empty result.
            if (ids == null)
                return new DtoUnassigned();

            ids.ForEach(id =>
            {
                var user = _domainSession.Get<User>(id);
                // Each user is undefined with the version just loaded, so the expected version
                // always matches the current one rather than coming from the client. Ids are
                // processed in array order, and an exception for any one stops the rest.
                user.Undefine(user.Version);
            });
            return new DtoUnassigned();
        }

        /// <summary>
        /// Retrieve all the users with info of basic user properties(including multiple)
        /// needed in search, sort - for managing users screen.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<UserAdministrationDto> GetUsersForAdministration(IList<VistaUserDto> vistaUsers,
            IList<PrincipalDto> windowsUsers)
        {
            return _userRepository.GetUsersForAdministration(vistaUsers, windowsUsers);
        }

        /// <summary>
        /// Retrieves information for specific user from database
        /// Alternatively, the client passes vistAUser in
        /// the case where the user is not yet defined in database.
        /// </summary>
        /// <returns>Information for specified database user</returns>
        public UserEditDto GetUserForAdministration(Guid id, VistaUserDto vistAUser)
        {
            return _userRepository.GetUserForAdministration(id, vistAUser);
        }

        public IEnumerable<UserRoleDto> GetUsersRoles()
        {
            return _userRolesRepository.GetUserRoles();
        }

        public IEnumerable<PrincipalDto> GetVbecsUsersPrincipals(UserRoles? role)
        {
            return _userRepository.GetUsersPrincipals(role);
        }

        public DtoGeneric<Guid?> FindGuidUserByLogonId(string logonId)
        {
            // A logon id with no matching user yields a DTO holding null rather than an exception,
            // so callers must check the value.
            var foundUser = _userRepository.FindUserByLogonId(logonId);
            if (foundUser == null)
            {
                return new DtoGeneric<Guid?>(null);
            }
            return new DtoGeneric<Guid?>(foundUser.Id);
        }
    }
}
