using System;

namespace VBECS.Common2.ClientContext
{
    public enum UserRoles
    {
        user,
        administrator
    }

    public interface IPrincipal
    {
        String DisplayName { get; }
        UserRoles[] Roles { get; }
    }
}
