/*
 * Describes one division role change for a user: the new role, the division by nullable id and by
 * code, and the prior role. Nothing checks that the id and the code name the same division.
 */
using System;

namespace VBECS.Common2.Dto.User
{
    public class UserDivisionRoleChange
    {
        public UserDivisionRoleChange(UserRoleTypeEnum roleId, Guid? divisionId, String divisionCode, UserRoleTypeEnum originalRoleId)
        {
            RoleId = roleId;
            DivisionId = divisionId;
            DivisionCode = divisionCode;
            OriginalRoleId = originalRoleId;
        }

        public UserRoleTypeEnum RoleId { get; private set; }
        /// <summary>
        /// May be null; DivisionCode is stored on its own and can still be set when there is no id.
        /// </summary>
        public Guid? DivisionId { get; private set; }
        public String DivisionCode { get; private set; }
        // The role the client last saw, to detect a concurrent change
        public UserRoleTypeEnum OriginalRoleId { get; private set; }
    }
}
