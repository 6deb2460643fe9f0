/*
 * Exposes a VistA authentication token string and whether it has expired.
 */
using System;

namespace VBECS.Common2.ClientContext
{
    public interface IAuthenticationToken
    {
        Boolean Expired { get; }
        String Token { get; }
    }
}
