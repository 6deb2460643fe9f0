/*
 * Serves as the base for an interface server. Start resolves an endpoint, creates a communication
 * server through the factory, wires its fatal-error, connect and disconnect events, and starts it.
 * Each connecting client has its message-received event routed to the subclass's
 * client_message_received, and subclasses also supply the logger. Stop halts and drops the server,
 * so a later Start builds a new one.
 */
using System;
using System.Net;
using System.Threading;
using renrelio.VBECS.Communication.Channels;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.Communication.Server;
using VBECS.Shared.AppServices;
using VBECS.Shared.Contracts;
using VBECS.Shared.Extensions;

namespace VBECS.Services.Common {
    public abstract class InterfaceServer : renrelio.vbecs.Common.IServer {

        protected renrelio.VBECS.Communication.Server.IServer Server;

        public event EventHandler<ThreadExceptionEventArgs> FatalErrorOccured;

        public void Start() {
            // A second Start while a server exists is ignored.
            if(null != Server) {
                return;
            }

            // The as-cast yields null for a null or non-IP endpoint, so either fails here before
            // any server is created.
            var ipEndPoint = get_endpoint() as IPEndPoint;
            if(null == ipEndPoint) {
                throw new ApplicationException("InterfaceServer accepts only IPEndPoint");
            }
            Server = ServerFactory.CreateServer(ipEndPoint);
            // Fatal errors are relayed with the inner server as sender; the null-conditional skips
            // the raise when nothing has subscribed.
            Server.FatalErrorOccured += (sender, args) => FatalErrorOccured?.Invoke(sender, args);
            Server.ClientDisconnected += server_client_disconnected;
            Server.ClientConnected += server_client_connected;
            Server.Start();
            get_logger().Debug($"A server started (on ip: {ipEndPoint.Address}, port {ipEndPoint.Port})");
        }
        public void Stop() {
            if(null == Server) {
               return;
            }
            Server.Stop();
            Server = null;
        }

        private void server_client_connected(object sender, ClientDummyEventArgs e) {
            get_logger().Debug("A new client is connected. Client Id = " + e.Client.Id);
            ((IMessager)e.Client).MessageReceived += client_message_received;
        }
        private void server_client_disconnected(object sender, ClientDummyEventArgs e) {
            get_logger().Debug("A client is disconnected! Client Id = " + e.Client.Id);
        }


        protected abstract ILogger get_logger();
        protected abstract void client_message_received(object sender, MessageEventArgs e);
        protected virtual EndPoint get_endpoint() {
            // The default endpoint comes from the VBECS_EndPoint setting; a malformed address is
            // logged and the FormatException rethrown.
            var endpoint = GlobalContext.Instance().AppSettingsReader.GetValue<IVbecsEndPoint>("VBECS_EndPoint");
            try {
                return endpoint.GetConnectionEndPoint();
            }
            catch(FormatException) {
                get_logger().Error($"Failed to create a server for this IP: {endpoint.Address}");
                throw;
            }

        }
    }
}
