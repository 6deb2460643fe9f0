/*
 * Signs on with access and verify codes while always asking VistA to change the verify code, then
 * supplies the new code when the client base class requests it. A server message captured by
 * notify_user aborts the exchange, whether before sending codes a second time or before answering
 * the change request.
 */
using System;
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;


namespace VBECS.VistALinkRepository.Services {
    class RpcBrokerChangeAccessVerify : renrelio.vbecs.DAL.VistALink.Client.RpcBrokerAccessVerify {
        private string _notifyUserMessage;


        public RpcBrokerChangeAccessVerify() {
        }

        public RpcBrokerChangeAccessVerify(string accessCode, string verifyCode, string newVerifyCode) {
            AccessCode = accessCode;
            VerifyCode = verifyCode;
            NewVerifyCode = newVerifyCode;

            // Checked after the assignments, so a null or empty new code throws ArgumentException
            // before any connection is made.
            if (String.IsNullOrEmpty(NewVerifyCode)) {
                throw new ArgumentException("newVerifyCode");
            }
        }

        protected override void notify_user(string message) {
            _notifyUserMessage = message;
        }

        protected override ChangeAccessVerifyContainer change_access_verify_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo) {
            // BrokerManager wraps this InvalidOperationException as a SystemError
            // BusinessException before callers see it.
            if (_notifyUserMessage != null) {
                throw new InvalidOperationException(_notifyUserMessage);
            }

            ServerInfo = serverInfo;

            // Codes are sent upper-cased with the current culture, with the new one given twice as
            // value and check. For example, new code abc12 is sent as ABC12.
            return new ChangeAccessVerifyContainer {
                VerifyCodeCheck = NewVerifyCode.ToUpper(),
                VerifyCode = NewVerifyCode.ToUpper(),
                OldVerifyCode = VerifyCode.ToUpper()
            };
        }

        protected override AccessVerifyContainer get_access_verify_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo) {
            if (ServerInfo != null && _notifyUserMessage != null) {
                throw new Exceptions.InvalidAccessVerifyException(_notifyUserMessage);
            }

            ServerInfo = serverInfo;

            return new AccessVerifyContainer {
                AccessCode = AccessCode,
                VerifyCode = VerifyCode,
                RequestVerifyCodeChangeFlag = true,
                VistAEndPoint = serverConnectionInfo
            };
        }

        public IVistaLinkServerSetupAndIntroInfo ServerInfo { get; private set; }
        public String AccessCode { get; }
        public String VerifyCode { get; }
        public String NewVerifyCode { get; }
    }
}
