/*
 * Opens a socket session, signs on through a fixed handshake, and then tracks whether that session
 * is logged on. Connect, under a lock, replaces any previous messager and sends TCPConnect,
 * sign-on setup, the SAML token and the app-handle request in that order. Only after all of them
 * does it set IsConnected and raise ConnectionStateChanged(true). A Disconnected event from the
 * messager clears the flag and raises ConnectionStateChanged(false); Dispose and Close release the
 * messager and forget the endpoint.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using renrelio.VBECS.Communication.Channels;
using renrelio.VBECS.Communication.Clients;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.Communication.Protocols;
using renrelio.VBECS.XWBRPCBroker.Messages;
using VBECS.Shared.AppServices;
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;
using VBECS.Shared.Extensions;

namespace renrelio.VBECS.XWBRPCBroker
{
    public class XwbRpcBroker : IDisposable, IBroker
    {
        /// <summary>
        /// Passed to each new SequentialMessager as its request timeout.
        /// </summary>
        private const int DefaultRpcRequestTimeout = 30000;

        private readonly ILogger _logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Serializes Connect calls, so two sign-ons never share or replace the messager in the
        /// middle of a handshake.
        /// </summary>
        private readonly object _lockerObject = new object();

        public event UpdateStatusEventHandler ConnectionStateChanged;

        private SequentialMessager<MockPinger> _messager; // The Connection/Communication Object
        private IVbecsEndPoint _vistAEndPoint; // For comparing current connection to new connections.

        /// <summary>
        /// Set only after the app handle arrives; cleared on reconnect, on disconnect and on
        /// dispose.
        /// </summary>
        private bool _isLoggedOn;
        private readonly IntPtr? _parentWindow;

        /// <summary>
        /// Text of the app-handle reply; null after a cancelled certificate choice.
        /// </summary>
        public string AppHandle { get; private set; }

        public XwbRpcBroker(IntPtr? parentWindow = null)
        {
            _parentWindow = parentWindow;
        }

        /// <summary>
        /// Reports failure through the return value. Exceptions, including a null endpoint, go to
        /// exceptionCallback and Connect returns false; a cancelled certificate dialog returns
        /// false without calling the callback.
        /// </summary>
        public bool Connect(IVbecsEndPoint serverConnectionInfo, Action<Exception> exceptionCallback, bool nonBlocking = false)
        {
            try
            {
                if (serverConnectionInfo == null)
                {
                    throw new ArgumentNullException(nameof(serverConnectionInfo));
                }

                lock (_lockerObject)
                {
                    // Connecting again to the same address and port while logged on does nothing
                    // and returns true; any other endpoint tears down the current session.
                    if (IsConnected && serverConnectionInfo.Address == VistAEndPoint?.Address && serverConnectionInfo.PortNumber == VistAEndPoint?.PortNumber)
                    {
                        _logger.Warn($"Rpc Broker is already logged on to: {VistAEndPoint?.Address}:{VistAEndPoint?.PortNumber}");
                        return true;
                    }
                    
                    _logger.Debug($"Connect is called. IP: {serverConnectionInfo.Address}, PORT: {serverConnectionInfo.PortNumber}");

                    _vistAEndPoint = serverConnectionInfo;

                    try
                    {
                        // Unsubscribing first means disposing the old connection cannot reach
                        // client_on_disconnected and notify subscribers while the new session
                        // starts.
                        if (_messager != null)
                        {
                            _messager.Disconnected -= client_on_disconnected;
                        }

                        _messager?.Dispose();

                        _isLoggedOn = false;

                        _messager =
                            new SequentialMessager<MockPinger>(
                                ClientFactory.CreateClient<MockPinger>(serverConnectionInfo.GetConnectionEndPoint(),
                                    new MessagesProtocolEot(null, new XwbBrokerMessageFactory())), DefaultRpcRequestTimeout);

                        _messager.Disconnected += client_on_disconnected;
                        _disposed = false; // a failed attempt's Close disposed the broker; Dispose releases the new connection

                        _messager.Connect();
                    }
                    catch
                    {
                        _logger.Error("Connection to VistA failed. Close and re-throw exception");
                        // Close disposes the broker and clears the endpoint. The rethrow then
                        // reaches the outer catch, which reports the error through
                        // exceptionCallback.
                        Close();
                        throw;
                    }

                    // TCPConnectMessage
                    _logger.Debug("Send: TCPConnectMessage");
                    var messageResponse = _messager.SendReceive(new TCPConnectMessage());
                    if (messageResponse is ErrorMessage)
                    {
                        messageResponse.GetBytes();
                    }

                    // XusSignonSetup
                    _logger.Debug("Send: XusSignonSetup");
                    messageResponse = _messager.SendReceive(new XusSignonSetup());
                    if (messageResponse is ErrorMessage)
                    {
                        messageResponse.GetBytes();
                    }

                    // XusEssoValidate - needs valid certificate

                    _logger.Debug("Send: XusEssoValidate");
                    // Blocks for the certificate dialog and the HTTP request. Failures there, such
                    // as no matching certificate or an invalid SAML status, throw into the outer
                    // catch.
                    var token = SamlContext.Instance().SamlTokenProvider.GetToken(_parentWindow);
                    if (token != null)
                    {
                        messageResponse = _messager.SendReceive(new XusEssoValidate(token));
                        if (messageResponse is ErrorMessage)
                        {
                            messageResponse.GetBytes();
                        }
                    }
                    else
                    {
                        // The socket stays open here while IsConnected stays false, so a later
                        // Connect to the same endpoint repeats the whole handshake.
                        AppHandle = null;
                        _logger.Debug("User canceled certificate selection");
                        return false;
                    }

                    // XusGetAppHandle
                    _logger.Debug("Send: XusGetAppHandle");
                    // An ErrorMessage or any other reply that is not a TextMessage gives null
                    // here, and the check below turns that into an exception.
                    AppHandle = (_messager?.SendReceive(new XusGetAppHandle()) as TextMessage)?.Text;

                    if (string.IsNullOrEmpty(AppHandle))
                    {
                        throw new XWBRPCException("XusGetAppHandle: no data received");
                    }

                    _isLoggedOn = true;
                    ConnectionStateChanged?.Invoke(true);
                }
            }
            catch (Exception ex)
            {
                // Any failure releases the connection before the callback runs, so the callback
                // sees a broker with no live session.
                _messager?.Dispose();
                exceptionCallback?.Invoke(ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Raised by the messager when the socket drops. Only the current messager is subscribed,
        /// because Connect unsubscribes the old one.
        /// </summary>
        private void client_on_disconnected(object sender, EventArgs eventArgs)
        {
            _logger.Debug("client_on_disconnected called, inform subscribers");
            _isLoggedOn = false;
            ConnectionStateChanged?.Invoke(false);
        }

        public bool IsConnected => _isLoggedOn;

        public IVbecsEndPoint VistAEndPoint => _vistAEndPoint;

        ~XwbRpcBroker()
        {
            Dispose(false);
        }

        /// <summary>
        /// With disposing false, as from the finalizer, only the flag is set and the messager is
        /// left alone; the endpoint is cleared only on explicit disposal.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                lock (this) // ensure no other operations can start
                {
                    if (disposing)
                    {
                        if (_messager != null)
                        {
                            _messager.Dispose();
                            _messager.Disconnected -= client_on_disconnected;
                            _isLoggedOn = false;
                            _messager = null;
                        }

                        _vistAEndPoint = null;
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            _logger.Debug("Dispose is called");
            Dispose(true);
            // Finalization is skipped once resources are released explicitly.
            GC.SuppressFinalize(this);
        }

        private bool _disposed;
        public VistAUserInfo UserInfo => null;

        public string ExecuteRpc(string rpcRequestName, string securityContext, 
            Action<IRpcRequestParameters> addParametersCallback = null, int? timeout = null)
        {
            throw new NotSupportedException();
        }

        public string ExecuteRpc(string rpcRequestName, Action<IRpcRequestParameters> addParametersCallback = null, int? timeout = null)
        {
            throw new NotSupportedException();
        }

        public void Close()
        {
            // Same as Dispose. A closed broker can still reconnect, because Connect builds a new
            // messager.
            Dispose();
        }

        public bool EnsureConnectionIsAvailable(Action<Exception> exceptionCallback = null)
        {
            throw new NotSupportedException();
        }
    }
}
