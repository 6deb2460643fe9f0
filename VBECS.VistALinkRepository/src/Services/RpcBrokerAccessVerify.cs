/*
 * Supplies access and verify codes to the VistALink client base class during a sign-on and turns
 * its callbacks into exceptions that BrokerManager handles. A server message captured by
 * notify_user, followed by a second request for codes, raises InvalidAccessVerifyException. Any
 * request to change the verify code raises ChangeAccessVerifyException.
 */
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;


namespace VBECS.VistALinkRepository.Services {
    class RpcBrokerAccessVerify : renrelio.vbecs.DAL.VistALink.Client.RpcBrokerAccessVerify {
        private string _notifyUserMessage;


        public RpcBrokerAccessVerify() {
        }

        public RpcBrokerAccessVerify(string accessCode, string verifyCode, bool requestChangeVerify = false) {
            AccessCode = accessCode;
            VerifyCode = verifyCode;
            RequestChangeVerify = requestChangeVerify;
        }

        protected override void notify_user(string message) {
            _notifyUserMessage = message;
        }

        protected override ChangeAccessVerifyContainer change_access_verify_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo) {
            throw new Exceptions.ChangeAccessVerifyException();
        }

        protected override AccessVerifyContainer get_access_verify_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo) {

            // On the first request ServerInfo is still null, so codes are sent once. A repeat
            // request after a server message is reported as refused codes carrying that message.
            if (ServerInfo != null && _notifyUserMessage != null) {
                throw new Exceptions.InvalidAccessVerifyException(_notifyUserMessage);
            }

            ServerInfo = serverInfo;

            return new AccessVerifyContainer {
                AccessCode = AccessCode,
                VerifyCode = VerifyCode,
                RequestVerifyCodeChangeFlag = RequestChangeVerify,
                VistAEndPoint = serverConnectionInfo
            };
        }

        public IVistaLinkServerSetupAndIntroInfo ServerInfo { get; private set; }
        public string AccessCode { get; }
        public string VerifyCode { get; }
        public bool RequestChangeVerify { get; }
    }
}
