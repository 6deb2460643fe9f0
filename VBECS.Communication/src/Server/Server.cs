/*
 * Accepts TCP clients on one end point and wraps each one as a channel with its own MLLP protocol
 * instance, because the protocol keeps a connection's partial frames. A background thread accepts
 * connections, tracks them in a locked list and raises ClientConnected. Each channel's
 * Disconnected removes it from the list and raises ClientDisconnected. Stop ends the accept loop
 * by stopping the listener, then closes every tracked client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using renrelio.VBECS.Communication.Channels;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.Communication.Protocols;

namespace renrelio.VBECS.Communication.Server
{
    /// <summary>
    /// A server that accepts clients on an end point
    /// </summary>
    public interface IServer
    {
        event EventHandler<ThreadExceptionEventArgs> FatalErrorOccured;
        event EventHandler<ClientDummyEventArgs> ClientConnected;
        event EventHandler<ClientDummyEventArgs> ClientDisconnected;

        void Start();

        void Stop();
    }

    /// <summary>
    /// The server's side of a client's connection
    /// </summary>
    public interface IClientDummy
    {
        long Id { get; }

        IPEndPoint EndPoint { get; }

        void Send(IMessage message);
    }

    public class ClientDummyEventArgs : EventArgs
    {
        public ClientDummyEventArgs(IClientDummy client)
        {
            Client = client;
        }

        public IClientDummy Client { get; }
    }

    public static class ServerFactory
    {
        /// <summary>
        /// Makes a TCP server of the end point for HL7 messages framed with MLLP
        /// </summary>
        public static IServer CreateServer(IPEndPoint endPoint)
        {
            return new TcpServer(endPoint);
        }
    }

    internal class TcpServer : IServer
    {
        private readonly IPEndPoint _endPoint;
        private readonly List<TcpChannel> _clients = new List<TcpChannel>();
        private TcpListener _listener;
        /// <summary>
        /// This is volatile so the accept thread sees the value Stop sets; it tells an expected
        /// accept failure during shutdown apart from a real one.
        /// </summary>
        private volatile bool _stopping;

        public event EventHandler<ThreadExceptionEventArgs> FatalErrorOccured;
        public event EventHandler<ClientDummyEventArgs> ClientConnected;
        public event EventHandler<ClientDummyEventArgs> ClientDisconnected;

        internal TcpServer(IPEndPoint endPoint)
        {
            _endPoint = endPoint;
        }

        public void Start()
        {
            _stopping = false;
            _listener = new TcpListener(_endPoint);
            _listener.Start();
            new Thread(accept_clients) { IsBackground = true, Name = "TcpServer " + _endPoint }.Start();
        }

        public void Stop()
        {
            // This is set before the listener stops, because stopping makes AcceptSocket throw and
            // the catch must already see the shutdown.
            _stopping = true;
            _listener.Stop();
            lock (_clients)
            {
                // Closing a client ends its reading thread, whose Disconnected handler waits for
                // this lock, so the list is not changed while ForEach runs.
                _clients.ForEach(client => client.Dispose());
            }
        }

        private void accept_clients()
        {
            try
            {
                while (true)
                {
                    var client = new TcpChannel(_listener.AcceptSocket(), new MessagesProtocolMllp());
                    // The handler is attached before reading starts, so even a connection that
                    // drops at once is removed from the list.
                    client.Disconnected += (sender, e) =>
                    {
                        lock (_clients)
                        {
                            _clients.Remove(client);
                        }
                        ClientDisconnected?.Invoke(this, new ClientDummyEventArgs(client));
                    };
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    // ClientConnected is raised before StartReading, so handlers see the client
                    // before any of its messages or its disconnect.
                    ClientConnected?.Invoke(this, new ClientDummyEventArgs(client));
                    client.StartReading();
                }
            }
            catch (Exception exception)
            {
                // Any failure ends the loop, so after a fatal error no more clients are accepted
                // until Start is called again.
                if (!_stopping)
                {
                    FatalErrorOccured?.Invoke(this, new ThreadExceptionEventArgs(exception));
                }
            }
        }
    }
}
