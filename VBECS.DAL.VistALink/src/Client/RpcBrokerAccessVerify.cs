using System;
using System.Text;
using System.Xml;
using renrelio.vbecs.DAL.VistALink.OpenLibrary;
using renrelio.VBECS.Communication.Clients;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.Communication.Protocols;
using global::VBECS.Shared.Contracts;
using global::VBECS.Shared.Contracts.VistALink;
using global::VBECS.Shared.Extensions;

namespace renrelio.vbecs.DAL.VistALink.Client
{
    /// <summary>
    /// A VistALink connection: connects to VistA, reads its setup and intro text, signs a user on (by an application
    /// handle, or by access and verify codes that the subclass supplies, changing the verify code when VistA asks for it)
    /// and runs remote procedure calls.
    /// </summary>
    /// <remarks>
    /// Wire format. Over TCP, each message is one ASCII XML document ended by EOT (0x04); each request gets one
    /// response on the same connection. The document element is <c>&lt;VistaLink type="..."&gt;</c>; in the security
    /// messages (types SetupAndIntroText, Logon and ChangeVerify, requests and responses) its first child is
    /// <c>&lt;SecurityInfo version="1.0"/&gt;</c>.
    /// <list type="bullet">
    /// <item>SetupAndIntroText: the response holds <c>&lt;SetupInfo serverName volume uci device numberOfAttempts/&gt;</c>
    /// and <c>&lt;IntroText&gt;</c> (CDATA).</item>
    /// <item>Logon: the request holds <c>&lt;AppHandle&gt;</c> (CDATA, the token) or <c>&lt;AccessVerify requestCvc="true|false"&gt;</c>
    /// (CDATA, the obfuscated "access;verify"). The response's attribute <c>result</c> is <c>success</c> (with
    /// <c>&lt;PostSignInText&gt;</c> and <c>&lt;User duz firstName lastName/&gt;</c>), <c>failure</c> (with <c>&lt;Message&gt;</c>)
    /// or <c>changeVerify</c> (with <c>&lt;Message&gt;</c>: the verify code must be changed first).</item>
    /// <item>ChangeVerify: the request holds <c>&lt;ChangeVerify&gt;</c> (CDATA, the obfuscated "old;new;new again"); the
    /// response is as a logon's, <c>success</c> or <c>failure</c>.</item>
    /// <item>Rpc: the request holds the RPC's <c>&lt;Request&gt;</c> (<see cref="RpcRequest"/>); the response holds
    /// <c>&lt;Response&gt;</c> (CDATA, the result).</item>
    /// <item>Any request the server cannot answer gets <c>&lt;VistaLink type="Fault"&gt;</c> holding a <c>&lt;Fault&gt;</c> (<see cref="FaultInfo"/>).</item>
    /// </list>
    /// </remarks>
    public abstract class RpcBrokerAccessVerify : IDisposable
    {
        private const string DefaultRpcContext = "VBECS VISTALINK CONTEXT";
        private SequentialMessager<MockPinger> _messager;

        /// <summary>
        /// The application handle (token) to sign on with instead of access and verify codes
        /// </summary>
        public string AppHandle { get; protected set; }

        /// <summary>
        /// The user signed on
        /// </summary>
        public VistAUserInfo UserInfo { get; private set; }

        /// <summary>
        /// Connects and signs on; false, after the callback has the exception, when that fails, and false when the
        /// subclass gives no codes
        /// </summary>
        public bool Connect(IVbecsEndPoint serverConnectionInfo, Action<Exception> exceptionCallback, bool nonBlocking)
        {
            try
            {
                Close();
                _messager = new SequentialMessager<MockPinger>(
                    ClientFactory.CreateClient<MockPinger>(serverConnectionInfo.GetConnectionEndPoint(), new MessagesProtocolEot(null, null)),
                    GlobalConfig.DefaultRpcRequestTimeout.ToInt32Milliseconds());
                _messager.Connect();

                var serverInfo = new ServerSetupAndIntroInfo(send("SetupAndIntroText", null));
                var response = AppHandle != null
                    ? send("Logon", writer => XmlUtility.GenWriteElementWithCData(writer, "AppHandle", AppHandle))
                    : logon_with_codes(serverInfo, serverConnectionInfo);
                if (response == null)
                {
                    Close();
                    return false;
                }
                if (response.GetAttribute("result") != "success")
                {
                    throw new SecurityFaultException(new FaultInfo(FaultCode.Client, message_of(response), null, null, null, null));
                }

                var user = XmlUtility.ParseGetRequiredElementByUniqueTagName(response, "User");
                UserInfo = new VistAUserInfo
                {
                    Duz = user.GetAttribute("duz"),
                    FirstName = user.GetAttribute("firstName"),
                    LastName = user.GetAttribute("lastName")
                };
                return true;
            }
            catch (Exception exception)
            {
                Close();
                exceptionCallback?.Invoke(exception);
                return false;
            }
        }

        /// <summary>
        /// Runs the RPC in the default context and returns its result
        /// </summary>
        public string ExecuteRpc(string rpcName)
        {
            return ExecuteRpc(rpcName, null, null);
        }

        /// <summary>
        /// Runs the RPC with the parameters the callback adds, waiting for it the timeout (in milliseconds) or the
        /// library's default
        /// </summary>
        public string ExecuteRpc(string rpcName, Action<IRpcRequestParameters> addParametersCallback, int? timeout)
        {
            var request = timeout.HasValue
                ? new RpcRequest(rpcName, DefaultRpcContext, new Timeout(timeout.Value))
                : new RpcRequest(rpcName, DefaultRpcContext);
            addParametersCallback?.Invoke(request.Parameters);

            return XmlUtility.ParseGetRequiredElementWithUniqueNameCDataValue(send("Rpc", request.WriteRpcRequestToXml), "Response");
        }

        /// <summary>
        /// The codes to sign on with, for the server's setup; null gives up the sign-on
        /// </summary>
        protected abstract AccessVerifyContainer get_access_verify_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo);

        /// <summary>
        /// The new verify code, when VistA asks for a change; null cannot change it
        /// </summary>
        protected virtual ChangeAccessVerifyContainer change_access_verify_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo)
        {
            return null;
        }

        /// <summary>
        /// Tells the user why VistA refused the codes, before they are asked again
        /// </summary>
        protected virtual void notify_user(string message)
        {
        }

        private XmlElement logon_with_codes(IVistaLinkServerSetupAndIntroInfo serverInfo, IVbecsEndPoint serverConnectionInfo)
        {
            for (var attempt = 1; ; attempt++)
            {
                var codes = get_access_verify_codes(serverInfo, serverConnectionInfo);
                if (codes == null)
                {
                    return null;
                }

                var response = send("Logon", writer =>
                {
                    writer.WriteStartElement("AccessVerify");
                    writer.WriteAttributeString("requestCvc", codes.RequestVerifyCodeChangeFlag ? "true" : "false");
                    writer.WriteCData(VistAObfuscator.Obfuscate(codes.AccessCode + ";" + codes.VerifyCode));
                    writer.WriteEndElement();
                });
                if (response.GetAttribute("result") == "changeVerify")
                {
                    var change = change_access_verify_codes(serverInfo, serverConnectionInfo);
                    if (change == null)
                    {
                        throw new SecurityFaultException(new FaultInfo(FaultCode.Client, message_of(response), null, null, null, null));
                    }
                    response = send("ChangeVerify", writer => XmlUtility.GenWriteElementWithCData(writer, "ChangeVerify",
                        VistAObfuscator.Obfuscate(change.OldVerifyCode + ";" + change.VerifyCode + ";" + change.VerifyCodeCheck)));
                }
                if (response.GetAttribute("result") == "success" || attempt >= serverInfo.NumberOfAttempts)
                {
                    return response;
                }
                notify_user(message_of(response));
            }
        }

        private static string message_of(XmlElement response)
        {
            return XmlUtility.ParseGetRequiredElementByUniqueTagName(response, "Message").InnerText;
        }

        /// <summary>
        /// Sends a message of the type and returns the document element of the response; a fault becomes its exception
        /// </summary>
        private XmlElement send(string type, Action<XmlWriter> writeContent)
        {
            if (_messager == null)
            {
                throw new InvalidOperationException("Not connected to VistA");
            }
            var isSecurityMessage = type != "Rpc";

            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("VistaLink");
                writer.WriteAttributeString("type", type);
                if (isSecurityMessage)
                {
                    SecurityMessageImplementationMixin.WriteCommonSecurityXmlContent(writer);
                }
                writeContent?.Invoke(writer);
                writer.WriteEndElement();
            }

            var reply = _messager.SendReceive(new TextMessage(text.ToString()));
            var document = new XmlDocument();
            document.LoadXml(GlobalConfig.NetworkMessageEncoding.GetString(reply.GetBytes()));
            if (document.DocumentElement.GetAttribute("type") == "Fault")
            {
                throw new VistALinkFaultException(new FaultInfo(document.DocumentElement));
            }
            if (isSecurityMessage)
            {
                SecurityMessageImplementationMixin.ParseCommonSecurityXmlContent(document);
            }
            return document.DocumentElement;
        }

        public void Close()
        {
            _messager?.Dispose();
            _messager = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// The setup and intro text of the server
        /// </summary>
        private sealed class ServerSetupAndIntroInfo : IVistaLinkServerSetupAndIntroInfo
        {
            public ServerSetupAndIntroInfo(XmlElement response)
            {
                var setup = XmlUtility.ParseGetRequiredElementByUniqueTagName(response, "SetupInfo");
                ServerName = setup.GetAttribute("serverName");
                Volume = setup.GetAttribute("volume");
                Uci = setup.GetAttribute("uci");
                Device = setup.GetAttribute("device");
                NumberOfAttempts = int.Parse(setup.GetAttribute("numberOfAttempts"));
                IntroText = XmlUtility.ParseGetRequiredElementWithUniqueNameCDataValue(response, "IntroText");
            }

            public string ServerName { get; }
            public string Volume { get; }
            public string Uci { get; }
            public string Device { get; }
            public int NumberOfAttempts { get; }
            public string IntroText { get; }
        }
    }
}
