/*
 * Builds user data for administration screens by joining VBECS database users, VistA users and
 * Active Directory group members. VistA users and VBECS records are matched by DUZ, and division
 * roles are matched by division code. Directory lookups read a group name for users, a group name
 * for administrators and a domain from the global VBECS configuration, then list members of one or
 * both groups. Writes go through stored procedures, one call per user and one per division role.
 * Principal insertion is not supported here and always throws.
 */
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Domain.Entities;
using VBECS.Domain.Entities.Divisions;
using VBECS.Domain.RepositoryContracts;
using VBECS.Shared.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using renrelio.vbecs.Common;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using VBECS.LegacyRepository.Entity;
using VBECS.Domain.Repository;
using log4net;
using UserDivisionRole = VBECS.Common2.Dto.User.UserDivisionRole;

namespace VBECS.LegacyRepository.Repository
{
    internal class VbecsUserRepository : IVbecsUserRepository
    {
        private readonly IDivisionRepository _divisionRepository;
        private readonly IGlobalConfigurationRepository _globalConfigurationRepository;
        private readonly ILog _logger;

        private const string CONFIG_KEY_USER_DOMAIN_GROUP_NAME = "VbecsUsersDomainGroupName";
        private const string CONFIG_KEY_ADMIN_DOMAIN_GROUP_NAME = "VbecsAdminDomainGroupName";
        private const string CONFIG_KEY_DOMAIN = "Domain";

        /// <summary>
        /// Keeps the division and configuration repositories used by the lookups below.
        /// </summary>
        public VbecsUserRepository(IDivisionRepository divisionRepository, IGlobalConfigurationRepository globalConfigurationRepository, ILog logger)
        {
            _divisionRepository = divisionRepository;
            _globalConfigurationRepository = globalConfigurationRepository;
            _logger = logger;
        }

        public IList<Guid> GetDivisionUsersIds(Guid divisionId)
        {
            // A division found by the mapped-division lookup gives null rather than an empty list.
            // Any other id must resolve to exactly one division, whose code selects its active
            // users.
            var mappedDivision = VbecsDivisionFinder.FindMappedDivisionByGuid(divisionId);
            if (mappedDivision != null)
                return null;

            var division = VbecsDivisionFinder.Single(divisionId);
            return VbecsUserFinder.AllActiveInDivision(division.DivisionCode).Keys.Select(u => u.Id).ToList();
        }

        public UserEditDto FindUserByLogonId(string logonId)
        {
            // An unknown logon id gives null. A found user is returned with a null role list, so
            // no division roles are loaded here.
            var vbecsUser = VbecsUserFinder.SingleOrDefault(logonId);
            return vbecsUser == null 
                ? null 
                : new UserEditDto(vbecsUser.VistAUserName, vbecsUser.Duz, vbecsUser.Initials, 
                    vbecsUser.Id, vbecsUser.UserNTLoginID, vbecsUser.Name, 
                    vbecsUser.IsActive, vbecsUser.Email, null, vbecsUser.RowVersion);
        }

        public UserEditDto GetUserForAdministration(Guid id, VistaUserDto vistAUser)
        {
            var user = VbecsUserFinder.Single(id);

            var longDivs = _divisionRepository.GetVbecsDivisions().Select(div => new { div.Id, div.DivisionName, div.DivisionCode })
                .ToList(); // all Vbecs divisions

            var vbecsRoles = Entity.UserDivisionRole.Find(user.UserNTLoginID)
                .Where(x => x.IsActive)
                .Select(x => new UserDivisionRole(x.RoleId, x.DivisionId, x.DivisionCode, x.DivisionName))
                .ToList(); // user roles in all Vbecs divisions

            // Without a VistA user, the result keeps every active VBECS role as stored.
            if (vistAUser == null)
                return new UserEditDto(user.VistAUserName, user.Duz, user.Initials, user.Id, user.UserNTLoginID, user.Name, user.IsActive, user.Email, vbecsRoles, user.RowVersion);

            // Merges roles by division code. Example: VistA codes A and B, active roles A=admin
            // and C=user, VBECS divisions A, B and C give A=admin, B with the default role plus
            // division B's id and name, and C=user with a null code. SingleOrDefault throws if two
            // active roles, or two VBECS divisions, share a code.
            var resultDivisionRoles = new List<UserDivisionRole>();
            // ReSharper disable once LoopCanBePartlyConvertedToQuery
            foreach (var divisionsCode in vistAUser.DivisionCodes)
            {
                var roleForUser = vbecsRoles.SingleOrDefault(x => x.DivisionCode == divisionsCode);
                if (roleForUser == null)
                {
                    var div = longDivs.SingleOrDefault(x => x.DivisionCode == divisionsCode);
                    if (div == null)
                    {
                        // A VistA division code that matches no VBECS division keeps only the
                        // code; id and name stay null.
                        resultDivisionRoles.Add(new UserDivisionRole(default(UserRoleTypeEnum), null, divisionsCode, null));
                    }
                    else
                    {
                        resultDivisionRoles.Add(new UserDivisionRole(default(UserRoleTypeEnum), div.Id, divisionsCode, div.DivisionName));
                    }
                }
                else
                {
                    resultDivisionRoles.Add(new UserDivisionRole(roleForUser.RoleId, roleForUser.DivisionId, roleForUser.DivisionCode, roleForUser.DivisionName));
                    // The matched role is removed so that the loop below only sees roles for
                    // divisions the VistA user does not list.
                    vbecsRoles.Remove(roleForUser);
                }
            }

            // Leftover roles keep their role, id and name, but their division code is set to null.
            vbecsRoles.ForEach(x => { resultDivisionRoles.Add(new UserDivisionRole(x.RoleId, x.DivisionId, null, x.DivisionName)); });

            return new UserEditDto(user.VistAUserName, user.Duz, user.Initials, user.Id, user.UserNTLoginID, user.Name, user.IsActive, user.Email, resultDivisionRoles, user.RowVersion);
        }

        public IEnumerable<UserAdministrationDto> GetUsersForAdministration(IList<VistaUserDto> vistaUsers, IList<PrincipalDto> windowsUsers)
        {
            // Every database user becomes one entry. Active users carry full attributes, and
            // inactive users carry only an inactive record. The VistA name is looked up by DUZ; it
            // is null when the VistA list is null or has no match, and a DUZ that appears twice in
            // that list makes SingleOrDefault throw.
            var dbUsers = VbecsUserFinder.All()
                .Select(x => x.IsActive
                    ? new UserAdministrationDto(vistaUsers?.SingleOrDefault(vu => vu.Duz == x.Duz)?.Name, x.Duz,
                        new AdminUserAttributes(x.Id, x.UserNTLoginID, x.Name, x.Initials, x.IsActive, x.Email, x.VistAUserName, x.RowVersion), null)
                    : new UserAdministrationDto(vistaUsers?.SingleOrDefault(vu => vu.Duz == x.Duz)?.Name, x.Duz,
                        null, new InactiveRecord(x.VistAUserName, x.Id)))
                .ToList();

            // Keeps one entry per DUZ, taking the active one if present and otherwise the first.
            // Two active records with the same DUZ make SingleOrDefault throw.
            var compiledUsers=dbUsers.GroupBy(x => x.Duz).Select(g =>
            {
                var u = g.SingleOrDefault(x => x.UserAttributes?.IsActive ?? false);
                return u ?? g.First();
            });

            // After VistA-only users are appended, entries with a null VistAUserName are dropped
            // when they carry an inactive record.
            return append_undefined_users_from_vista(compiledUsers.ToList(), vistaUsers).Where(x => x.VistAUserName != null || x.InactiveRecord == null).ToList();
        }

        /// <summary>
        /// Adds the passed list in place with one entry, without attributes, for each VistA user
        /// whose DUZ is not already present. A null VistA list leaves it unchanged, and the same
        /// list instance is returned.
        /// </summary>
        public IEnumerable<UserAdministrationDto> append_undefined_users_from_vista(IList<UserAdministrationDto> vbecsUsers, IList<VistaUserDto> vistaUsers)
        {
            vistaUsers?.Where(v => vbecsUsers.All(x => x.Duz != v.Duz))
                .ForEach(x => { vbecsUsers.Add(new UserAdministrationDto(x.Name, x.Duz, null, null)); });

            return vbecsUsers;
        }

        public void AddUsers(IList<UserEditDto> items)
        {
            // For each user, the user insert runs before that user's role inserts, and the roles
            // refer to the user by NT login id rather than by GUID.
            foreach (var user in items)
            {
                new StoredProcedure().GetBoolReturnValue("dbo.spInsertVbecsUser", new[]
                {
                    StoredProcedure.MakeParameter("@vistausername", user.VistAUserName, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@recordstatuscode", Utility.GetRecordStatusCodeCharFromBoolean(user.IsActive), SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@userduz", user.Duz, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@userinitials", user.Initials, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@username", user.Name, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@vbecsuserid", user.UserNTLoginID, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@vbecsuserguid", user.Id, SqlDbType.UniqueIdentifier),
                    StoredProcedure.MakeParameter("@useremail", user.Email, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar)
                });
                // A null role list is treated as empty. Every role is inserted with an active
                // status, whatever the user's own status is.
                foreach (var role in user.DivisionRoles ?? new List<UserDivisionRole>())
                {
                    new StoredProcedure().GetBoolReturnValue("dbo.spInsertVbecsUserDivisionRole", new[]
                    {
                        StoredProcedure.MakeParameter("@divisioncode", role.DivisionCode, SqlDbType.VarChar),
                        StoredProcedure.MakeParameter("@userroleid", (int)role.RoleId, SqlDbType.Int),
                        StoredProcedure.MakeParameter("@vbecsuserid", user.UserNTLoginID, SqlDbType.VarChar),
                        StoredProcedure.MakeParameter("@recordstatuscode", Utility.GetRecordStatusCodeCharFromBoolean(true), SqlDbType.Char),
                        StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar)
                    });
                }
            }
        }

        /// <summary>
        /// Loads members of both directory groups and throws AccessDenied when the logon name,
        /// compared case-insensitively, is not among them or lacks the requested role. A missing or
        /// duplicated configuration key makes Single throw first.
        /// </summary>
        public PrincipalDto GetUserPrincipal(string logonName, UserRoles role)
        {
            var settings = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Vbecs);
            var adminDomainGroupName = settings.Single(x => x.Id.Key == CONFIG_KEY_ADMIN_DOMAIN_GROUP_NAME).Value;
            var userDomainGroupName = settings.Single(x => x.Id.Key == CONFIG_KEY_USER_DOMAIN_GROUP_NAME).Value;
            var adDomain = settings.Single(x => x.Id.Key == CONFIG_KEY_DOMAIN).Value;

            var users = GetUsersPrincipals();

            var user = users.SingleOrDefault(u => string.Equals(u.LogonName, logonName, StringComparison.InvariantCultureIgnoreCase));
            if (user == null)
                throw new BusinessException(BusinessExceptionEnum.AccessDenied, "User is not found in the Active Directory");

            if (!user.Roles.Any(r => r == role))
                throw new BusinessException(BusinessExceptionEnum.AccessDenied, "User doesn't have permissions");

            return user;
        }

        public IList<PrincipalDto> GetUsersPrincipals(UserRoles? role = default(UserRoles?))
        {
            var settings = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Vbecs);
            var adminDomainGroupName = settings.Single(x => x.Id.Key == CONFIG_KEY_ADMIN_DOMAIN_GROUP_NAME).Value;
            var userDomainGroupName = settings.Single(x => x.Id.Key == CONFIG_KEY_USER_DOMAIN_GROUP_NAME).Value;
            var adDomain = settings.Single(x => x.Id.Key == CONFIG_KEY_DOMAIN).Value;

            // VbecsUser lists the user group and VbecsAdministrator lists the admin group. With no
            // role both are read, and any other enum value gives an empty list.
            if (role.HasValue && (role == UserRoles.VbecsUser))
                return get_ad_users(userDomainGroupName, adminDomainGroupName, userDomainGroupName, adDomain);
            if (role.HasValue && (role == UserRoles.VbecsAdministrator))
                return get_ad_users(adminDomainGroupName, adminDomainGroupName, userDomainGroupName, adDomain);
            if (!role.HasValue)
            {
                var realUsers = get_ad_users(userDomainGroupName, adminDomainGroupName, userDomainGroupName, adDomain);
                var realAdminUsers = get_ad_users(adminDomainGroupName, adminDomainGroupName, userDomainGroupName, adDomain);

                // Merges by logon name with the default case-sensitive comparison. A name found in
                // both groups becomes one new entry with both roles, and its other fields come
                // from the user group's entry.
                return realUsers.Concat(realAdminUsers).GroupBy(x => x.LogonName).Select(g =>
                {
                    var u = g.First();
                    return g.Count() == 1
                        ? u
                        : new PrincipalDto(u.DisplayName, new[] { UserRoles.VbecsUser, UserRoles.VbecsAdministrator }, u.LogonName,
                            u.SecondName, u.GivenName, u.Email, u.Description);
                }).ToList();
            }

            return new List<PrincipalDto>();
        }

        public void AddPrincipals(IEnumerable<PrincipalDto> principals)
        {
            throw new NotImplementedException("Legacy repository doesn't support user principals insertion");
        }

        /// <summary>
        /// A group name that is not found gives an empty list. Only direct members that are user
        /// principals are kept, so other principal types are skipped.
        /// </summary>
        private IList<PrincipalDto> get_ad_users(string domainGroupName, string adminDomainGroupName, string userDomainGroupName, string adDomain)
        {
            var principals = new List<PrincipalDto>();
            var contextAdGrp = new PrincipalContext(ContextType.Domain, adDomain);
            var group = GroupPrincipal.FindByIdentity(contextAdGrp, domainGroupName);
            if (group != null)
                foreach (var principal in group.GetMembers())
                    if (principal is UserPrincipal userPrincipal)
                    {
                        var roles = new List<UserRoles>();
                        // Roles come from comparing the queried group name with the configured
                        // names. If both configured names are equal, each member gets both roles.
                        if (domainGroupName == adminDomainGroupName)
                            roles.Add(UserRoles.VbecsAdministrator);

                        if (domainGroupName == userDomainGroupName)
                            roles.Add(UserRoles.VbecsUser);

                        principals.Add(new PrincipalDto(userPrincipal.DisplayName, roles.ToArray(), userPrincipal.SamAccountName, userPrincipal.Surname, userPrincipal.GivenName, userPrincipal.EmailAddress, userPrincipal.Description));
                    }

            return principals;
        }
    }
}
