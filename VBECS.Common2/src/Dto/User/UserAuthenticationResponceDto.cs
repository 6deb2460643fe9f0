/*
 * Result of a user authentication call. It pairs the authenticated principal with the VBECS
 * environment the client runs in, and both are stored as given without checks.
 */
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    public class UserAuthenticationResponceDto : DtoBase
    {
        public UserAuthenticationResponceDto(PrincipalDto principal, IVbecsEnvironment vbecsEnvironment)
        {
            Principal = principal;
            VbecsEnvironment = vbecsEnvironment;
        }

        public PrincipalDto Principal { get; private set; }
        public IVbecsEnvironment VbecsEnvironment { get; private set; }
    }
}
