/*
 * Declares the WCF contract for bulk loading data. Server information, user roles, VistA users,
 * VBECS users, VistA divisions, time zones, accession areas, facilities, divisions and principals
 * each have an Insert operation returning DtoUnassigned. GetUsersPrincipals reads principals back.
 */
using System.Collections.Generic;
using System.ServiceModel;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;

namespace VBECS.Common2.ServiceContract.Migration
{
    [ServiceContract]
    public interface IMigrationService : IContract
    {
        /// <summary>
        /// InsertServerInfo pairs a VistA endpoint with server info. These are the same two types
        /// that GetServerInfo in the VistA authentication contract takes and returns.
        /// </summary>
        [OperationContract]
        DtoUnassigned InsertServerInfo(VbecsEndPointDto vistAEndPoint, VistAServerInfoDto serverInfo);
        /// <summary>
        /// User roles and VBECS users are passed as IList, while the other inserts take
        /// IEnumerable. The contract itself sets no order between these calls.
        /// </summary>
        [OperationContract]
        DtoUnassigned InsertUserRoles(IList<UserRoleDto> items);
        [OperationContract]
        DtoUnassigned InsertVistAUsers(IEnumerable<VistaUserDto> items);
        [OperationContract]
        DtoUnassigned InsertVbecsUsers(IList<UserEditDto> items);
        [OperationContract]
        DtoUnassigned InsertVistaDivisions(IEnumerable<VistaDivisionDto> items);
        [OperationContract]
        DtoUnassigned InsertTimeZones(IEnumerable<TimeZoneDto> items);
        [OperationContract]
        DtoUnassigned InsertAccessionAreas(IEnumerable<AccessionAreaDto> items);
        [OperationContract]
        DtoUnassigned InsertFacilities(IEnumerable<FacilityDto> facilities);
        [OperationContract]
        DtoUnassigned InsertDivisions(IEnumerable<AdminDivisionDto> divisions);
        [OperationContract]
        IEnumerable<PrincipalDto> GetUsersPrincipals();
        [OperationContract]
        DtoUnassigned InsertPrincipals(IEnumerable<PrincipalDto> principals);
    }
}
