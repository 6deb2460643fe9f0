/*
 * Holds one user's role in one division, along with the division's id and code. The setters are
 * protected, so User replaces an instance rather than editing it when a role changes.
 */
using System;
using VBECS.Common2.Dto.User;
using VBECS.CQRS.Domain;

namespace VBECS.Domain.DomainModels.User
{
    public class UserDivisionRole
    {
        public UserDivisionRole(UserRoleTypeEnum roleId, Guid divisionId,
                                string divisionCode)
        {
            RoleId = roleId;
            DivisionId = divisionId;
            DivisionCode = divisionCode;
        }

        public UserRoleTypeEnum RoleId { get; protected set; }
        public Guid DivisionId { get; protected set; }
        public string DivisionCode { get; protected set; }
    }
}
