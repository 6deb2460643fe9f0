/*
 * Groups what is known about the calling user: OS identity, VistA identity, principal, environment
 * and a settable current division code. IVistAUserIdentity adds the VistA name, DUZ, token,
 * endpoint and server setup details.
 */
using System;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Common2.ClientContext
{
    public interface IUserContext
    {
        IOSIdentity OSIdentity { get; }
        IVistAUserIdentity VistAUserIdentity { get; }

        String CurrentDivisionCode { get; set; }

        IPrincipal Principal { get; }
        IVbecsEnvironment VbecsEnvironment { get; }
    }

    public interface IVistAUserIdentity
    {
        string Name { get; }

        string Duz { get; }

        IAuthenticationToken Token { get; }

        Shared.Contracts.IVbecsEndPoint EndPoint { get; }

        IVistaLinkServerSetupAndIntroInfo ServerInfo { get; }
    }
}
