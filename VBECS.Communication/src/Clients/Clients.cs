using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using renrelio.VBECS.Communication.Channels;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.Communication.Protocols;

namespace renrelio.VBECS.Communication.Clients
{
    /// <summary>
    /// The client side of a connection
    /// </summary>
    public interface IClient : IMessager, IDisposable
    {
        event EventHandler Disconnected;

        void Connect();

        void Send(IMessage message);
    }

    public static class ClientFactory
    {
        /// <summary>
        /// Makes a TCP client of the end point that frames its messages with the protocol
        /// </summary>
        /// <typeparam name="TPinger">Keeps the connection alive between messages</typeparam>
        public static IClient CreateClient<TPinger>(EndPoint endPoint, IMessageProtocol protocol)
        {
            return new TcpChannel(endPoint, protocol);
        }
    }

    /// <summary>
    /// A pinger that sends nothing: the connection lives as long as its messages keep it
    /// </summary>
    public class MockPinger
    {
    }

    /// <summary>
    /// Sends one message at a time and waits for its reply
    /// </summary>
    public class SequentialMessager<TPinger> : IDisposable
    {
        private readonly IClient _client;
        private readonly int _timeoutMilliseconds;
        /// <summary>
        /// This field is not readonly because a completed collection refuses further Add calls.
        /// Connect replaces it after a disconnect has completed it.
        /// </summary>
        private BlockingCollection<IMessage> _replies = new BlockingCollection<IMessage>();
        /// <summary>
        /// Only one request is in flight at a time, so each reply is matched to the request just
        /// sent.
        /// </summary>
        private readonly object _sendLock = new object();

        public event EventHandler Disconnected;

        public SequentialMessager(IClient client, int timeoutMilliseconds)
        {
            _client = client;
            _timeoutMilliseconds = timeoutMilliseconds;
            // The handler reads the _replies field on each message, so replies go to whichever
            // collection Connect last put there.
            _client.MessageReceived += (sender, e) => _replies.Add(e.Message);
            _client.Disconnected += (sender, e) =>
            {
                // Completing the collection ends a waiting TryTake at once. SendReceive then
                // reports the closed connection instead of waiting out the timeout.
                _replies.CompleteAdding();
                Disconnected?.Invoke(this, e);
            };
        }

        public void Connect()
        {
            if (_replies.IsAddingCompleted)
            {
                _replies = new BlockingCollection<IMessage>(); // the dropped connection completed the last one
            }
            _client.Connect();
        }

        /// <summary>
        /// Sends the message and returns the reply; throws TimeoutException when none comes in time,
        /// IOException when the connection closes first
        /// </summary>
        public IMessage SendReceive(IMessage message)
        {
            lock (_sendLock)
            {
                IMessage reply;
                // Drops replies left over from an earlier timed-out request, so they are not taken
                // as the reply to this one.
                while (_replies.TryTake(out reply))
                {
                }
                _client.Send(message);
                if (_replies.TryTake(out reply, _timeoutMilliseconds))
                {
                    return reply;
                }
                // TryTake returns false both on timeout and on a completed, empty collection. The
                // completed state tells the two apart.
                if (_replies.IsAddingCompleted)
                {
                    throw new IOException("The connection closed before the reply came");
                }
                throw new TimeoutException("No reply came in " + _timeoutMilliseconds + " ms");
            }
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
