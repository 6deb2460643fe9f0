/*
 * Carries one requested division-role change into User.ChangeDivisionalAccess. RoleId is the
 * wanted role, where Undefined means remove, and OriginalRoleId is the role the caller started
 * from; it is checked against the stored role to detect changes made in between.
 */
using System;
using VBECS.Common2.Dto.User;
using VBECS.CQRS.Domain;

namespace VBECS.Domain.DomainModels.User
{
    public class UserDivisionRoleChange
    {
        public UserDivisionRoleChange(UserRoleTypeEnum roleId, Guid divisionId, string divisionCode, UserRoleTypeEnum originalRoleId)
        {
            RoleId = roleId;
            DivisionId = divisionId;
            DivisionCode = divisionCode;
            OriginalRoleId = originalRoleId;
        }

        public UserRoleTypeEnum OriginalRoleId { get; protected set; }
        public UserRoleTypeEnum RoleId { get; protected set; }
        public Guid DivisionId { get; protected set; }
        public string DivisionCode { get; protected set; }
    }
}
