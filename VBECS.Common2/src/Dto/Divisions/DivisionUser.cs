/*
 * Links a user to a division together with the user's role there. It carries the VBECS user name
 * and role name as well as the VistA user name and DUZ.
 */
using System;
using VBECS.Common2.Dto.User;

namespace VBECS.Common2.Dto.Divisions
{
    public class DivisionUser
    {
        /// <summary>
        /// The constructor takes divisionId before userId, and both are Guids, so swapping them
        /// still compiles.
        /// </summary>
        public DivisionUser(Guid divisionId, Guid userId, String userName, String userRoleName, UserRoleTypeEnum roleType, string vistAuserName, string duz)
        {
            UserId = userId;
            DivisionId = divisionId;
            UserName = userName;
            UserRoleName = userRoleName;
            RoleType = roleType;
            VistAUserName = vistAuserName;
            Duz = duz;
        }

        public Guid UserId { get; protected set; }
        public Guid DivisionId { get; protected set; }
        public UserRoleTypeEnum RoleType { get; protected set; }
        public String UserName { get; protected set; }
        public String UserRoleName { get; protected set; }
        public String VistAUserName { get; protected set; }
        public String Duz { get; protected set; }
    }
}
