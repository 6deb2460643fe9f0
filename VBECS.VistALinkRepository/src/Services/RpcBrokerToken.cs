/*
 * Connects to VistA by presenting an existing token as the application handle. If the client base
 * class asks for access and verify codes instead, the hook throws NotImplementedException and the
 * connection fails.
 */
using System;
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;


namespace VBECS.VistALinkRepository.Services {
    class RpcBrokerToken : renrelio.vbecs.DAL.VistALink.Client.RpcBrokerAccessVerify {
        public RpcBrokerToken(string token) {
            AppHandle = token;
        }

        protected override AccessVerifyContainer get_access_verify_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo) {
            throw new NotImplementedException();
        }
    }
}
