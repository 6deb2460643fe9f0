using VBECS.CQRS.Messages;

namespace VBECS.Domain.Helpers.Domain
{
    /// <summary>
    /// A handler of the domain's events, which the in-process bus calls for each event it can handle
    /// </summary>
    public interface IHandles
    {
        /// <summary>
        /// Lets the bus skip this handler for messages it does not handle.
        /// </summary>
        bool CanHandle<T>(T message) where T : IMessage;

        void Handle<T>(T message) where T : IMessage;
    }
}
