namespace VBECS.CQRS.Events
{
    /// <summary>
    /// Hands saved events to whoever handles them
    /// </summary>
    public interface IEventPublisher
    {
        /// <summary>
        /// Publishes one event
        /// </summary>
        /// <typeparam name="T">Type of the event; the repository passes the event's runtime type</typeparam>
        /// <param name="event">The event</param>
        void Publish<T>(T @event) where T : IEvent;
    }
}
