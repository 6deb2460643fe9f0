using System;
using System.Text;

namespace renrelio.VBECS.Communication.Common
{
    /// <summary>
    /// A message the communication channels carry
    /// </summary>
    public interface IMessage
    {
        byte[] GetBytes();
    }

    /// <summary>
    /// Base of the messages a protocol writes with their own bytes
    /// </summary>
    public abstract class BaseMessage : IMessage
    {
        public abstract byte[] GetBytes();
    }

    /// <summary>
    /// Makes the message that a received frame holds
    /// </summary>
    public interface IMessageFactory
    {
        IMessage CreateMessage(byte[] bytes);
    }

    /// <summary>
    /// The bytes of a frame, as they came
    /// </summary>
    public class RawDataMessage : BaseMessage
    {
        public RawDataMessage(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }

        public override byte[] GetBytes()
        {
            return Data;
        }
    }

    /// <summary>
    /// An ASCII text message
    /// </summary>
    public class TextMessage : BaseMessage
    {
        public TextMessage(byte[] data)
            : this(Encoding.ASCII.GetString(data))
        {
        }

        public TextMessage(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public override byte[] GetBytes()
        {
            return Encoding.ASCII.GetBytes(Text);
        }
    }

    /// <summary>
    /// A reply that reports an error: reading its bytes throws the error
    /// </summary>
    public class ErrorMessage : BaseMessage
    {
        public ErrorMessage(Exception error, IMessage originalMessage)
        {
            Error = error;
            OriginalMessage = originalMessage;
        }

        public Exception Error { get; }

        public IMessage OriginalMessage { get; }

        public override byte[] GetBytes()
        {
            throw Error;
        }
    }
}
