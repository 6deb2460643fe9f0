using renrelio.vbecs.Common;
using VBECS.RepositoryDomain.Entities;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VBECS.Common2.Dto.User;
using VBECS.Domain.RepositoryContracts;

namespace VBECS.LegacyRepository.Repository
{
    /// <summary>
    /// Reads and writes the user roles of the VBECS database through its stored procedures.
    /// </summary>
    internal class VbecsUserRolesRepository : IVbecsUserRolesRepository
    {
        private IEnumerable<UserRole> get_items()
        {
            var list = new List<UserRole>();
            // The procedure takes no parameters. An empty table gives an empty list.
            DataTable dt = StoredProcedure.GetDataTable("dbo.spGetUserRoleList", new System.Data.SqlClient.SqlParameter[] { });
            foreach (DataRow row in dt.Rows)
            {
                list.Add(new UserRole()
                {
                    Id = StDbNullConvert.ToInt32(row["UserRoleId"]),
                    Name = StDbNullConvert.ToString(row["UserRoleName"]),
                    SortOrder = StDbNullConvert.ToInt32(row["SortColumn"])
                });
            }
            return list;
        }

        public IEnumerable<UserRoleDto> GetUserRoles()
        {

            // The database role id is cast straight to UserRoleTypeEnum, so stored ids must match
            // the enum values.
            var roles = get_items().Select((item) =>
            {
                return new UserRoleDto((UserRoleTypeEnum)item.Id, item.Name, item.SortOrder);
            }).ToList();
            // The "-- None --" entry always comes first with sort order 0. An empty table
            // therefore still yields one entry.
            roles.Insert(0, new UserRoleDto(UserRoleTypeEnum.None, "-- None --", 0));
            return roles;
        }

        /// <summary>
        /// Inserts the roles; "-- None --" (id 0), which GetUserRoles adds to the list, is not a role
        /// </summary>
        public void AddUserRoles(IList<UserRoleDto> userRoles)
        {
            foreach (var role in userRoles.Where(r => r.Id != UserRoleTypeEnum.None))
            {
                // Each role is inserted by its own procedure call, in list order.
                new StoredProcedure().GetBoolReturnValue("dbo.spInsertUserRole", new[]
                {
                    StoredProcedure.MakeParameter("@userroleid", (int)role.Id, SqlDbType.Int),
                    StoredProcedure.MakeParameter("@userrolename", role.Name, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@sortcolumn", role.SortOrder, SqlDbType.Int)
                });
            }
        }
    }
}
