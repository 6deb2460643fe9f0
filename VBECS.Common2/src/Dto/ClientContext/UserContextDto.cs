/*
 * Serializable copy of a user context that wraps the OS identity, VistA identity and principal in
 * their own DTOs but passes the environment through as it is.
 */
using VBECS.Common2.ClientContext;
using VBECS.Common2.Message;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Common2.Dto.ClientContext
{
    public class UserContextDto : DtoBase, IUserContext
    {
        public UserContextDto(IUserContext context)
        {
            // OSIdentity is wrapped without a null check, so the source context must supply one.
            OSIdentity = new OSIdentityDto(context.OSIdentity);
            VistAUserIdentity = context.VistAUserIdentity == null
                ? null
                : new VistAUserIdentityDto(context.VistAUserIdentity);
            CurrentDivisionCode = context.CurrentDivisionCode;
            Principal = context.Principal == null ? null : new PrincipalDto(context.Principal);
            // This is the same environment object as the source's, not a new DTO.
            VbecsEnvironment = context.VbecsEnvironment;
        }

        /// <summary>
        /// Identity-only context: the division code, environment, VistA identity and principal all
        /// stay null.
        /// </summary>
        public UserContextDto(IOSIdentity identity)
        {
            OSIdentity = new OSIdentityDto(identity);
            VistAUserIdentity = null;
            Principal = null;
        }

        public IOSIdentity OSIdentity { get; }
        public IVistAUserIdentity VistAUserIdentity { get; }
        public string CurrentDivisionCode { get; set; }
        public IPrincipal Principal { get; }
        public IVbecsEnvironment VbecsEnvironment { get; }
    }
}
