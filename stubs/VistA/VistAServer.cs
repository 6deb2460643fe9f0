// Stand-in for the VistA server's VistALink and RPC broker listeners: accepts the connections and answers each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using renrelio.vbecs.DAL.VistALink.OpenLibrary;

namespace VBECS.Stubs.VistA
{
    /// <summary>
    /// Listens on 127.0.0.1 for VistALink connections and answers the VistALink client (see
    /// <c>RpcBrokerAccessVerify</c> for the wire format): the setup and intro text, sign-on by access and verify codes
    /// or by application handle, the change of an expired verify code, and the RPCs VBECS calls, all from the data file.
    /// Each connection is served on its own thread and keeps its own sign-on.
    /// Also, once <see cref="StartBroker"/> is called, listens for RPC broker (XWB) connections and answers the sign-on
    /// <c>XwbRpcBroker</c> does: TCPConnect, XUS SIGNON SETUP, XUS ESSO VALIDATE and XUS GET TOKEN.
    /// </summary>
    public sealed class VistAServer : IDisposable
    {
        private const byte Eot = 0x04;
        /// <summary>
        /// Every signed-on user may use this one context and no other, whereas the real VistA
        /// server checks whether the user has the requested context option assigned.
        /// </summary>
        private const string RpcContext = "VBECS VISTALINK CONTEXT";
        private const string NotAuthenticated = "NOT AUTHENTICATED";

        private readonly VistAData _data;
        private readonly object _lock = new object();
        private readonly Dictionary<string, VistAUser> _tokens = new Dictionary<string, VistAUser>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private TcpListener _brokerListener;

        /// <summary>
        /// Reads the data file (see VistA.xml); the server does not listen until <see cref="Start"/>
        /// </summary>
        public VistAServer(string dataFile)
        {
            _data = VistAData.Load(dataFile);
        }

        /// <summary>
        /// The port listened on (0 until started)
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// The port the RPC broker listens on (0 until started)
        /// </summary>
        public int BrokerPort { get; private set; }

        /// <summary>
        /// Where to write one line per request received (null: nowhere)
        /// </summary>
        public TextWriter Log { get; set; }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the port (0: any free port, see <see cref="Port"/>)
        /// </summary>
        public void Start(int port)
        {
            lock (_clients)
            {
                if (_listener != null)
                {
                    throw new InvalidOperationException("The VistA stand-in is already started");
                }
                _listener = listen(port, answer, "VistA stand-in listener");
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            }
        }

        /// <summary>
        /// Starts the RPC broker listening on 127.0.0.1 at the port (0: any free port, see <see cref="BrokerPort"/>)
        /// </summary>
        public void StartBroker(int port)
        {
            lock (_clients)
            {
                if (_brokerListener != null)
                {
                    throw new InvalidOperationException("The VistA stand-in's RPC broker is already started");
                }
                _brokerListener = listen(port, answer_broker, "VistA stand-in RPC broker listener");
                BrokerPort = ((IPEndPoint)_brokerListener.LocalEndpoint).Port;
            }
        }

        private TcpListener listen(int port, Func<string, Connection, string> answerRequest, string name)
        {
            // Bound to the loopback address only, so only this machine can connect, whereas the
            // real VistA listeners take connections from the network.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => accept(listener, answerRequest)) { IsBackground = true, Name = name }.Start();
            return listener;
        }

        /// <summary>
        /// Stops listening (both listeners) and closes the open connections
        /// </summary>
        public void Stop()
        {
            lock (_clients)
            {
                _listener?.Stop();
                _listener = null;
                _brokerListener?.Stop();
                _brokerListener = null;
                foreach (var client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }

        /// <summary>
        /// Stops the server
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        private void accept(TcpListener listener, Func<string, Connection, string> answerRequest)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                lock (_clients)
                {
                    if (_listener != listener && _brokerListener != listener)
                    {
                        client.Close();
                        return;
                    }
                    _clients.Add(client);
                }
                new Thread(() => serve(client, answerRequest)) { IsBackground = true, Name = "VistA stand-in connection" }.Start();
            }
        }

        /// <summary>
        /// Answers the requests of one connection until the client closes it (or until a request is answered with null)
        /// </summary>
        private void serve(TcpClient client, Func<string, Connection, string> answerRequest)
        {
            var connection = new Connection();
            try
            {
                var stream = client.GetStream();
                var received = new List<byte>();
                string request;
                string reply;
                while ((request = read_message(stream, received)) != null && (reply = answerRequest(request, connection)) != null)
                {
                    var response = Encoding.ASCII.GetBytes(reply);
                    stream.Write(response, 0, response.Length);
                    stream.WriteByte(Eot);
                }
            }
            catch (Exception)
            {
                // the connection broke, or the server stopped
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }

        /// <summary>
        /// The next message (the bytes before the next EOT), or null when the client closed the connection
        /// </summary>
        private static string read_message(NetworkStream stream, List<byte> received)
        {
            var buffer = new byte[4096];
            int end;
            while ((end = received.IndexOf(Eot)) < 0)
            {
                var count = stream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                {
                    return null;
                }
                received.AddRange(buffer.Take(count));
            }
            var message = Encoding.ASCII.GetString(received.GetRange(0, end).ToArray());
            received.RemoveRange(0, end + 1);
            return message;
        }

        /// <summary>
        /// The response to one request; a request that cannot be answered gets a fault
        /// </summary>
        private string answer(string request, Connection connection)
        {
            var received = "Received a message that is not XML";
            try
            {
                var document = new XmlDocument();
                document.LoadXml(request);
                var root = document.DocumentElement;
                var type = root.GetAttribute("type");
                var rpc = type == "Rpc" ? root["Request"] : null;
                received = "Received " + (root.Name == "VistaLink" ? type : "<" + root.Name + ">");
                if (rpc != null)
                {
                    received += " " + rpc.GetAttribute("rpcName");
                }
                if (root.Name != "VistaLink")
                {
                    throw new InvalidOperationException("Not a VistaLink message: <" + root.Name + ">");
                }

                string reply;
                switch (type)
                {
                    case "SetupAndIntroText":
                        reply = setup_and_intro_text();
                        break;
                    case "Logon":
                        reply = logon(root, connection);
                        break;
                    case "ChangeVerify":
                        reply = change_verify(root, connection);
                        break;
                    case "Rpc":
                        reply = execute_rpc(rpc, connection);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown message type '" + type + "'");
                }
                log(received);
                return reply;
            }
            catch (Exception exception)
            {
                log(received + " -> fault: " + exception.Message);
                return fault(exception.Message);
            }
        }

        private string setup_and_intro_text()
        {
            return response("SetupAndIntroText", null, true, writer =>
            {
                writer.WriteStartElement("SetupInfo");
                writer.WriteAttributeString("serverName", _data.ServerName);
                writer.WriteAttributeString("volume", _data.Volume);
                writer.WriteAttributeString("uci", _data.Uci);
                writer.WriteAttributeString("device", _data.Device);
                writer.WriteAttributeString("numberOfAttempts", _data.NumberOfAttempts);
                writer.WriteEndElement();
                XmlUtility.GenWriteElementWithCData(writer, "IntroText", _data.IntroText);
            });
        }

        private string logon(XmlElement root, Connection connection)
        {
            connection.User = null;
            connection.ChangingVerify = null;

            if (root["AppHandle"] != null)
            {
                var token = XmlUtility.ParseGetRequiredElementWithUniqueNameCDataValue(root, "AppHandle");
                VistAUser tokenUser;
                lock (_lock)
                {
                    _tokens.TryGetValue(token, out tokenUser);
                }
                return tokenUser == null
                    ? failure("Logon", "Not a valid application handle.")
                    : signed_on("Logon", tokenUser, connection);
            }

            var accessVerify = XmlUtility.ParseGetRequiredElementByUniqueTagName(root, "AccessVerify");
            var codes = VistAObfuscator.Deobfuscate(XmlUtility.ParseGetRequiredElementWithUniqueNameCDataValue(root, "AccessVerify")).Split(';');
            VistAUser user = null;
            var expired = false;
            if (codes.Length == 2)
            {
                lock (_lock)
                {
                    user = _data.Users.FirstOrDefault(u => same(u.AccessCode, codes[0]) && same(u.VerifyCode, codes[1]));
                    expired = user != null && user.VerifyExpired;
                }
            }
            if (user == null)
            {
                return failure("Logon", "Not a valid ACCESS CODE/VERIFY CODE pair.");
            }
            if (expired || accessVerify.GetAttribute("requestCvc") == "true")
            {
                connection.ChangingVerify = user;
                return response("Logon", "changeVerify", true,
                    writer => writer.WriteElementString("Message", "VERIFY CODE must be changed before continued use."));
            }
            return signed_on("Logon", user, connection);
        }

        private string change_verify(XmlElement root, Connection connection)
        {
            var user = connection.ChangingVerify;
            if (user == null)
            {
                throw new InvalidOperationException("No VERIFY CODE change was asked for on this connection");
            }
            var codes = VistAObfuscator.Deobfuscate(XmlUtility.ParseGetRequiredElementWithUniqueNameCDataValue(root, "ChangeVerify")).Split(';');
            if (codes.Length != 3)
            {
                throw new InvalidOperationException("ChangeVerify must hold the current, the new and again the new VERIFY CODE");
            }
            string oldCode = codes[0], newCode = codes[1], newCodeAgain = codes[2];

            lock (_lock)
            {
                if (!same(oldCode, user.VerifyCode))
                {
                    return failure("ChangeVerify", "The current VERIFY CODE is not correct.");
                }
                if (!same(newCode, newCodeAgain))
                {
                    return failure("ChangeVerify", "The new VERIFY CODEs do not match.");
                }
                if (same(newCode, oldCode))
                {
                    return failure("ChangeVerify", "The new VERIFY CODE must be different from the current one.");
                }
                if (newCode.Length < 8 || newCode.Length > 20)
                {
                    return failure("ChangeVerify", "The new VERIFY CODE must be 8 to 20 characters long.");
                }
                // The new code lives only in memory until the process ends and is never written
                // back to the data file, whereas the real server stores the change.
                user.VerifyCode = newCode;
                user.VerifyExpired = false;
            }
            connection.ChangingVerify = null;
            return signed_on("ChangeVerify", user, connection);
        }

        private string signed_on(string type, VistAUser user, Connection connection)
        {
            connection.User = user;
            return response(type, "success", true, writer =>
            {
                writer.WriteStartElement("PostSignInText");
                foreach (var line in _data.PostSignInLines)
                {
                    writer.WriteElementString("Line", line);
                }
                writer.WriteEndElement();
                writer.WriteStartElement("User");
                writer.WriteAttributeString("duz", user.Duz);
                writer.WriteAttributeString("firstName", user.FirstName);
                writer.WriteAttributeString("lastName", user.LastName);
                writer.WriteEndElement();
            });
        }

        private string execute_rpc(XmlElement request, Connection connection)
        {
            if (connection.User == null)
            {
                throw new InvalidOperationException("No user is signed on to this connection");
            }
            if (request == null)
            {
                throw new InvalidOperationException("The Rpc message holds no <Request>");
            }
            string context;
            try
            {
                context = VistAObfuscator.Deobfuscate(XmlUtility.ParseGetRequiredElementWithUniqueNameCDataValue(request, "RpcContext"));
            }
            catch (ArgumentException)
            {
                context = null;
            }
            if (context != RpcContext)
            {
                throw new InvalidOperationException("Application context has not been created");
            }

            var rpcName = request.GetAttribute("rpcName");
            string result;
            switch (rpcName)
            {
                case "XUS GET TOKEN":
                    result = new_token(connection.User);
                    break;
                case "VBECS DIVISION LOOKUP":
                    result = xml(writer => write_list(writer, "Divisions", "Division", _data.Divisions, "divisionCode", "DivisionName"));
                    break;
                case "VBECS ACCESSION AREA LOOKUP":
                    result = xml(writer => write_list(writer, "AccessionAreas", "AccessionArea", _data.AccessionAreas, "AccessionAreaId", "AccessionAreaName"));
                    break;
                case "VBECS BLOOD BANK USER LOOKUP":
                    result = xml(write_blood_bank_users);
                    break;
                // Only the four RPC names above are answered, whereas the real server runs any RPC
                // that is registered and allowed by the context, so other calls that work against
                // VistA fault here.
                default:
                    throw new InvalidOperationException("Remote procedure '" + rpcName + "' doesn't exist on the server.");
            }
            return response("Rpc", null, false, writer => XmlUtility.GenWriteElementWithCData(writer, "Response", result));
        }

        /// <summary>
        /// The reply to one RPC broker request: the empty security and application segments, then the data; null (to
        /// close the connection) for a request that cannot be parsed or a command other than TCPConnect
        /// </summary>
        private string answer_broker(string text, Connection connection)
        {
            var request = BrokerRequest.Parse(text);
            if (request == null || (!request.IsRpc && request.Name != "TCPConnect"))
            {
                log("Received a broker request that cannot be answered -> connection closed");
                return null;
            }
            log("Received broker " + (request.IsRpc ? "RPC " : string.Empty) + request.Name);

            string data;
            if (!request.IsRpc)
            {
                data = "accept";
            }
            else if (request.Name == "XUS SIGNON SETUP")
            {
                data = _data.BrokerSignOn
                    ? string.Join("\r\n", _data.ServerName, _data.Volume, _data.Uci, _data.Device, _data.NumberOfAttempts, "0")
                    : NotAuthenticated;
            }
            else if (request.Name == "XUS ESSO VALIDATE")
            {
                connection.User = request.Parameters.Count == 1 ? saml_user(request.Parameters[0]) : null;
                data = connection.User != null ? "1" : "0";
            }
            else if (connection.User == null)
            {
                data = NotAuthenticated;
            }
            else
            {
                // Over the broker, XUS GET TOKEN is the only RPC answered after sign-on; any other
                // name gets this text and nothing runs, unlike the real server.
                data = request.Name == "XUS GET TOKEN"
                    ? new_token(connection.User)
                    : "Remote procedure '" + request.Name + "' doesn't exist on the server.";
            }
            return "\0\0" + data;
        }

        /// <summary>
        /// The user a SAML response from the token service signs on, or null. No token service stands here, so the
        /// response is not validated: it is taken when it is XML with a <c>Code</c> element whose text ends with
        /// <c>status/valid</c>; the user is the one whose DUZ is the text of the <c>NameID</c> element, or without
        /// one the first user.
        /// </summary>
        private VistAUser saml_user(string saml)
        {
            var document = new XmlDocument { XmlResolver = null };
            try
            {
                document.LoadXml(saml ?? string.Empty);
            }
            catch (XmlException)
            {
                return null;
            }
            if (!document.SelectNodes("//*[local-name()='Code']").Cast<XmlNode>()
                    .Any(code => code.InnerText.Trim().EndsWith("status/valid", StringComparison.Ordinal)))
            {
                return null;
            }
            var nameId = document.SelectSingleNode("//*[local-name()='NameID']");
            lock (_lock)
            {
                return nameId == null
                    ? _data.Users.FirstOrDefault()
                    : _data.Users.FirstOrDefault(u => u.Duz == nameId.InnerText.Trim());
            }
        }

        private string new_token(VistAUser user)
        {
            var bytes = new byte[16];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(bytes);
            }
            var token = BitConverter.ToString(bytes).Replace("-", string.Empty);
            lock (_lock)
            {
                _tokens[token] = user;
            }
            return token;
        }

        private static void write_list(XmlWriter writer, string listName, string itemName, List<KeyValuePair<string, string>> items, string keyName, string valueName)
        {
            writer.WriteStartElement(listName);
            foreach (var item in items)
            {
                writer.WriteStartElement(itemName);
                writer.WriteElementString(keyName, item.Key);
                writer.WriteElementString(valueName, item.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void write_blood_bank_users(XmlWriter writer)
        {
            writer.WriteStartElement("BloodBankUsers");
            foreach (var user in _data.Users.Where(u => u.BloodBank))
            {
                writer.WriteStartElement("BloodBankUser");
                writer.WriteElementString("UserDUZ", user.Duz);
                writer.WriteElementString("UserName", user.LastName + "," + user.FirstName);
                writer.WriteElementString("UserInitials", user.Initials);
                writer.WriteStartElement("Divisions");
                foreach (var division in user.Divisions)
                {
                    writer.WriteStartElement("Division");
                    writer.WriteElementString("divisionCode", division);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static string failure(string type, string message)
        {
            return response(type, "failure", true, writer => writer.WriteElementString("Message", message));
        }

        private static string fault(string message)
        {
            var faultString = string.IsNullOrEmpty(message) ? "The request cannot be answered" : message;
            return xml(writer =>
            {
                writer.WriteStartElement("VistaLink");
                writer.WriteAttributeString("type", "Fault");
                new FaultInfo(FaultCode.Client, faultString, null, null, null, null).WriteFaultInfoToXml(writer);
                writer.WriteEndElement();
            });
        }

        /// <summary>
        /// A <c>&lt;VistaLink type=".." result=".."&gt;</c> message, beginning with <c>&lt;SecurityInfo version="1.0"/&gt;</c>
        /// for the security messages
        /// </summary>
        private static string response(string type, string result, bool security, Action<XmlWriter> writeContent)
        {
            return xml(writer =>
            {
                writer.WriteStartElement("VistaLink");
                writer.WriteAttributeString("type", type);
                if (result != null)
                {
                    writer.WriteAttributeString("result", result);
                }
                if (security)
                {
                    writer.WriteStartElement("SecurityInfo");
                    writer.WriteAttributeString("version", "1.0");
                    writer.WriteEndElement();
                }
                writeContent(writer);
                writer.WriteEndElement();
            });
        }

        private static string xml(Action<XmlWriter> write)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                write(writer);
            }
            return text.ToString();
        }

        private static bool same(string code, string otherCode)
        {
            return string.Equals(code, otherCode, StringComparison.OrdinalIgnoreCase);
        }

        private void log(string line)
        {
            lock (_lock)
            {
                Log?.WriteLine(line);
            }
        }

        /// <summary>
        /// The sign-on state of one connection
        /// </summary>
        private sealed class Connection
        {
            /// <summary>The user signed on, or null</summary>
            public VistAUser User;

            /// <summary>The user VistA asked to change the verify code, or null</summary>
            public VistAUser ChangingVerify;
        }
    }
}
