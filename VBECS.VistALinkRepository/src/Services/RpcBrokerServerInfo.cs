/*
 * Reads a VistA server's setup and intro info without signing on. The code request hook only
 * records the info it is given and returns no codes.
 */
using System;
using VBECS.Common2.Message;
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;


namespace VBECS.VistALinkRepository.Services {
    class RpcBrokerServerInfo : renrelio.vbecs.DAL.VistALink.Client.RpcBrokerAccessVerify {
        private IVistaLinkServerSetupAndIntroInfo _serverInfo;

        protected override AccessVerifyContainer get_access_verify_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo) {
            _serverInfo = serverInfo;

            return null;
        }

        public IVistaLinkServerSetupAndIntroInfo GetServerInfo(IVbecsEndPoint serverConnectionInfo) {
            // Success depends only on whether the hook ran. If Connect returns, the
            // BusinessException thrown next lands in the same catch. That catch returns the
            // captured info, or else throws with the original failure as inner exception.
            try {
                Connect(serverConnectionInfo, exception => { throw exception; }, false);

                throw new BusinessException(BusinessExceptionEnum.SystemError, "Failed to get VistA server info");
            } catch(Exception ex) {
                if (_serverInfo == null) {
                    throw new BusinessException(BusinessExceptionEnum.SystemError, "Failed to get VistA server info", ex);
                }
                return _serverInfo;
            }
        }
    }
}
