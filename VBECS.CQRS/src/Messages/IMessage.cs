namespace VBECS.CQRS.Messages
{
    /// <summary>
    /// Marks a message that handlers can receive
    /// </summary>
    public interface IMessage
    {
    }
}
