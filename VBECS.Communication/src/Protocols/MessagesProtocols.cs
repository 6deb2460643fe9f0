using System.Collections.Generic;
using renrelio.VBECS.Communication.Common;

namespace renrelio.VBECS.Communication.Protocols
{
    /// <summary>
    /// Frames the messages written to a connection and cuts the bytes read from it into messages.
    /// One instance serves one connection.
    /// </summary>
    public interface IMessageProtocol
    {
        byte[] GetFrame(IMessage message);

        /// <summary>
        /// Takes the bytes just read and returns the messages they complete
        /// </summary>
        IList<IMessage> ReadMessages(byte[] buffer, int count);
    }

    /// <summary>
    /// A protocol whose frames are the message's bytes between a start and an end sequence
    /// </summary>
    public abstract class FramedMessagesProtocol : IMessageProtocol
    {
        private readonly byte[] _start;
        private readonly byte[] _end;
        private readonly IMessageFactory _messageFactory;
        private readonly List<byte> _received = new List<byte>();

        /// <param name="start">The bytes that open a frame (none: a frame starts where the last one ended)</param>
        /// <param name="end">The bytes that close a frame</param>
        /// <param name="messageFactory">Makes the messages from the frames (null: raw data messages)</param>
        protected FramedMessagesProtocol(byte[] start, byte[] end, IMessageFactory messageFactory)
        {
            _start = start ?? new byte[0];
            _end = end;
            _messageFactory = messageFactory;
        }

        public byte[] GetFrame(IMessage message)
        {
            var frame = new List<byte>(_start);
            frame.AddRange(message.GetBytes());
            frame.AddRange(_end);
            return frame.ToArray();
        }

        public IList<IMessage> ReadMessages(byte[] buffer, int count)
        {
            for (var i = 0; i < count; i++)
            {
                _received.Add(buffer[i]);
            }

            var messages = new List<IMessage>();
            int end;
            while ((end = index_of(_received, _end)) >= 0)
            {
                var start = _start.Length == 0 ? -1 : index_of(_received, _start);
                var dataStart = start >= 0 && start < end ? start + _start.Length : 0;
                var data = _received.GetRange(dataStart, end - dataStart).ToArray();
                _received.RemoveRange(0, end + _end.Length);
                messages.Add(_messageFactory == null ? new RawDataMessage(data) : _messageFactory.CreateMessage(data));
            }
            return messages;
        }

        private static int index_of(List<byte> bytes, byte[] sequence)
        {
            for (var i = 0; i <= bytes.Count - sequence.Length; i++)
            {
                var j = 0;
                while (j < sequence.Length && bytes[i + j] == sequence[j])
                {
                    j++;
                }
                if (j == sequence.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// HL7's Minimal Lower Layer Protocol: VT (0x0B), the message, FS CR (0x1C 0x0D)
    /// </summary>
    public class MessagesProtocolMllp : FramedMessagesProtocol
    {
        public MessagesProtocolMllp()
            : base(new byte[] { 0x0B }, new byte[] { 0x1C, 0x0D }, null)
        {
        }
    }

    /// <summary>
    /// Each message ends with EOT (0x04), as the VistA RPC broker frames them
    /// </summary>
    public class MessagesProtocolEot : FramedMessagesProtocol
    {
        /// <param name="start">The bytes that open a frame, or null</param>
        /// <param name="messageFactory">Makes the messages from the frames</param>
        public MessagesProtocolEot(byte[] start, IMessageFactory messageFactory)
            : base(start, new byte[] { 0x04 }, messageFactory)
        {
        }
    }
}
