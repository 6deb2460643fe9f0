/*
 * Defines the two user roles and a principal that carries a display name and a role list.
 */
using System;

namespace VBECS.Common2.ClientContext
{
    public enum UserRoles
    {
        user,
        administrator,
        /// <summary>
        /// Aliases share the two base values, so VbecsUser, AppUser and user all compare equal.
        /// </summary>
        VbecsUser = user,
        VbecsAdministrator = administrator,
        AppUser = user,
        SystemManager = administrator,
        System = administrator
    }

    public interface IPrincipal
    {
        String DisplayName { get; }
        UserRoles[] Roles { get; }
    }
}
