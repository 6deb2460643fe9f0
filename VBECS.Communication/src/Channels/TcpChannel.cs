/*
 * Wraps one TCP socket as a message channel. A client-side channel opens its own socket in
 * Connect, while a server-side one wraps an accepted socket and waits for StartReading. Outgoing
 * messages are framed by the protocol and written under a lock. A background thread reads the
 * socket and hands each chunk to the protocol, which keeps partial frames between reads; it raises
 * MessageReceived on that thread for each complete message. When the socket closes or fails, the
 * thread closes it and raises Disconnected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using renrelio.VBECS.Communication.Clients;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.Communication.Protocols;
using renrelio.VBECS.Communication.Server;

namespace renrelio.VBECS.Communication.Channels
{
    /// <summary>
    /// Carries the messages of one side of a connection
    /// </summary>
    public interface IMessager
    {
        event EventHandler<MessageEventArgs> MessageReceived;
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(IMessage message)
        {
            Message = message;
        }

        public IMessage Message { get; }
    }

    /// <summary>
    /// A TCP connection: a client's, which it opens, or one a server accepted.
    /// A background thread reads it and raises MessageReceived for each message its protocol cuts out.
    /// </summary>
    internal class TcpChannel : IClient, IClientDummy
    {
        /// <summary>
        /// All channels share this counter, and Interlocked.Increment makes each Id unique within
        /// the process, the first being 1.
        /// </summary>
        private static long _lastId;

        private readonly EndPoint _remoteEndPoint;
        private readonly IMessageProtocol _protocol;
        /// <summary>
        /// Serializes writes so that frames sent from several threads are not interleaved on the
        /// socket.
        /// </summary>
        private readonly object _sendLock = new object();
        private Socket _socket;

        public event EventHandler<MessageEventArgs> MessageReceived;
        public event EventHandler Disconnected;

        internal TcpChannel(EndPoint remoteEndPoint, IMessageProtocol protocol)
        {
            _remoteEndPoint = remoteEndPoint;
            _protocol = protocol;
            Id = Interlocked.Increment(ref _lastId);
        }

        internal TcpChannel(Socket socket, IMessageProtocol protocol)
            : this(socket.RemoteEndPoint, protocol)
        {
            _socket = socket;
        }

        public long Id { get; }

        public IPEndPoint EndPoint => _remoteEndPoint as IPEndPoint;

        public void Connect()
        {
            _socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            _socket.Connect(_remoteEndPoint);
            StartReading();
        }

        internal void StartReading()
        {
            new Thread(read_messages) { IsBackground = true, Name = "TcpChannel " + Id }.Start();
        }

        public void Send(IMessage message)
        {
            var frame = _protocol.GetFrame(message);
            lock (_sendLock)
            {
                _socket.Send(frame);
            }
        }

        public void Dispose()
        {
            _socket?.Close();
        }

        private void read_messages()
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                // Receive returns 0 when the peer closes the connection, which ends the loop; a
                // socket error, or Dispose closing the socket, throws and ends it too.
                while ((count = _socket.Receive(buffer)) > 0)
                {
                    foreach (var message in _protocol.ReadMessages(buffer, count))
                    {
                        MessageReceived?.Invoke(this, new MessageEventArgs(message));
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                // Disconnected is raised once per reading thread, however reading ended.
                _socket.Close();
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
