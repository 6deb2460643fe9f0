/*
 * Declares two calls: one returns environment information wrapped in DtoGeneric, and one
 * authenticates a user request. Unlike the other contracts here, it carries no WCF attributes.
 */
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Message;

namespace VBECS.Common2.ServiceContract
{
    public interface IVbecsAuthenticationService : IContract
    {
        DtoGeneric<IVbecsEnvironment> VbecsEnvironmentInfo();
        UserAuthenticationResponceDto Authenticate(UserAuthenticationRequestDto request);
    }
}
