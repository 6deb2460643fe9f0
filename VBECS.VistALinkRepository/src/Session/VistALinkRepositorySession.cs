/*
 * Guards creation of a VistALink repository session. The request must carry a user context, and a
 * user holding a VistA token and endpoint needs the shared broker manager to hold a token too.
 */
using System;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Message;
using VBECS.Domain.AppServices;
using VBECS.Domain.TransManager;
using VBECS.VistALinkRepository.Services;


namespace VBECS.VistALinkRepository.Session {
    class VistALinkRepositorySession : RepositorySessionBase {
        public VistALinkRepositorySession(IRequestContext requestContext) : base(requestContext) {
            if (requestContext.UserContext == null) {
                throw new ArgumentException("requestContext");
            }

            validate_specific_userIdentity(requestContext.UserContext);
        }

        private static void validate_specific_userIdentity(IUserContext context) {
            var vistAToken = context.VistAUserIdentity?.Token;

            // Passes when there is no token, no endpoint, or the broker manager already has a
            // token. The token check short-circuits, so VistAUserIdentity is not null when
            // EndPoint is read.
            if (String.IsNullOrEmpty(vistAToken?.Token) || (context.VistAUserIdentity.EndPoint == null)
                || BrokerManager.Instance().Token != null) {
                return;
            }

            throw new BusinessException(BusinessExceptionEnum.SystemError, "Requested operation requires VistALink connection");
        }
    }
}
