/*
 * Declares the repository contracts the domain reads and writes through, each extending the marker
 * IRepository. Most pair their read methods with an Add method that takes a batch of DTOs. Several
 * reads take lists of VistA divisions, VistA users or Windows principals as parameters, and the
 * VistA user and server lookups take the end point to use.
 */
using System;
using System.Collections.Generic;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Domain.Entities;
using VBECS.Domain.ReadModels.Interfacing;
using VBECS.Domain.Repository;

namespace VBECS.Domain.RepositoryContracts
{
    /// <summary>
    /// The VBECS divisions and the VistA divisions mapped to them
    /// </summary>
    public interface IDivisionRepository : IRepository
    {
        /// <summary>
        /// The VistA division list is optional here and defaults to null, while
        /// GetDivisionsForAdmin below has no default and must be given the list.
        /// </summary>
        AdminDivisionDto GetDivisionForAdministration(Guid id, IList<VistaDivisionDto> vistaDivisions = null);

        IEnumerable<AdminDivisionDto> GetDivisionsForAdmin(IList<VistaDivisionDto> vistaDivisions);

        IEnumerable<Entities.Divisions.VbecsDivision> GetVbecsDivisions();

        IList<Guid> GetMappedDivisionIdsByMappedToId(Guid divisionId);

        /// <summary>
        /// Both Find methods return Guid?, so callers must handle a null result for a division code
        /// instead of assuming a value.
        /// </summary>
        Guid? FindMappedInactiveDivisionIdByCode(string divisionCode);

        Guid? FindInactiveDivisionIdByCode(string divisionCode);
    }

    public interface ITimeZonesRepository : IRepository
    {
        IEnumerable<TimeZoneDto> GetTimeZones();

        void AddTimeZones(IEnumerable<TimeZoneDto> timeZones);
    }

    public interface IVbecsUserRolesRepository : IRepository
    {
        IEnumerable<UserRoleDto> GetUserRoles();

        void AddUserRoles(IList<UserRoleDto> userRoles);
    }

    public interface INationalFacilityRepository : IRepository
    {
        IEnumerable<FacilityDto> GetFacilities();

        FacilityDetailsDto GetFacilityDetailsById(Guid nationalFacilityId);

        void AddFacilities(IEnumerable<FacilityDto> facilities);
    }

    public interface IVbecsUserRepository : IRepository
    {
        IList<Guid> GetDivisionUsersIds(Guid divisionId);

        UserEditDto FindUserByLogonId(string logonId);

        UserEditDto GetUserForAdministration(Guid id, VistaUserDto vistAUser);

        /// <summary>
        /// Both lists are optional and default to null, so this can be called with neither VistA
        /// users nor Windows principals.
        /// </summary>
        IEnumerable<UserAdministrationDto> GetUsersForAdministration(IList<VistaUserDto> vistaUsers = null, IList<PrincipalDto> windowsUsers = null);

        void AddUsers(IList<UserEditDto> items);

        PrincipalDto GetUserPrincipal(string logonName, UserRoles role);

        /// <summary>
        /// The role is nullable and defaults to null, so it can be left out, unlike
        /// GetUserPrincipal above, which requires one.
        /// </summary>
        IList<PrincipalDto> GetUsersPrincipals(UserRoles? role = null);

        void AddPrincipals(IEnumerable<PrincipalDto> principals);
    }

    public interface IGlobalConfigurationRepository : IRepository
    {
        IList<GlobalConfiguration> GetByApplicationName(string applicationName);

        /// <summary>
        /// Update is overloaded: this one takes a whole GlobalConfiguration, the next addresses one
        /// setting by application name and key with its new string value.
        /// </summary>
        void Update(GlobalConfiguration item);

        void Update(string applicationName, string key, string value);
    }

    public interface IInterfaceRepository : IRepository
    {
        IList<InterfaceAdmin> GetInterfaces();

        IList<ReadModels.Interfacing.Service> GetServices();
    }

    public interface IVistAUserRepository : IRepository
    {
        IEnumerable<VistaUserDto> GetUsers();

        AuthenticationTokenDto ReNewToken(string token);

        AuthenticationResponceDto GetUserByToken(string token, VbecsEndPoint vistAEndPoint);

        /// <summary>
        /// The two GetUserByAV overloads differ only in their third argument: a new verify code as
        /// a string here, or a bool for requesting a verify change below.
        /// </summary>
        AuthenticationResponceDto GetUserByAV(string access, string verify, string newVerify, VbecsEndPoint vistAEndPoint);

        AuthenticationResponceDto GetUserByAV(string access, string verify, bool requestVerifyChange, VbecsEndPoint vistAEndPoint);

        void AddUsers(IEnumerable<VistaUserDto> users);
    }

    public interface IVistaDivisionRepository : IRepository
    {
        IEnumerable<VistaDivisionDto> GetDivisions();

        void AddDivisions(IEnumerable<VistaDivisionDto> divisions);
    }

    public interface IAccessionAreaRepository : IRepository
    {
        IEnumerable<AccessionAreaDto> GetAccessionAreas();

        void AddAccessionAreas(IEnumerable<AccessionAreaDto> accessionAreas);
    }

    public interface IVistAServerInfoFinder : IRepository
    {
        /// <summary>
        /// Server info is keyed by a VbecsEndPointDto, while the VistA user lookups above take the
        /// VbecsEndPoint entity.
        /// </summary>
        VistAServerInfoDto GetServerInfo(VbecsEndPointDto vistAEndPoint);

        void AddServerInfo(VbecsEndPointDto vistAEndPoint, VistAServerInfoDto serverInfo);
    }
}
