/*
 * Passes each refreshed VistA token back to the current request as a TokenRefreshed client notice.
 * Repositories hand SetNewToken to the broker manager as their token callback.
 */
using VBECS.Common2.Message;
using VBECS.Domain.AppServices;


namespace VBECS.VistALinkRepository.Services {
    class RequestTokenContainer {
        private readonly IRequestContext _context;

        public RequestTokenContainer(IRequestContext context) {
            _context = context;
        }

        public void SetNewToken(string token) {
            _context.Notifier.AddClientNotice(ClientNoticeEnum.TokenRefreshed, token);
        }
    }
}
