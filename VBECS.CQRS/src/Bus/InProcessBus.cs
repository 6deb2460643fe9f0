using System;
using VBECS.CQRS.Events;

namespace VBECS.CQRS.Bus
{
    /// <summary>
    /// Event publisher of the library. It has no handlers: an event published to it reaches no one.
    /// The domain's handlers are reached through the domain's own publisher.
    /// </summary>
    public class InProcessBus : IEventPublisher
    {
        /// <summary>
        /// Accepts an event and delivers it to no one
        /// </summary>
        /// <typeparam name="T">Type of the event</typeparam>
        /// <param name="event">The event</param>
        public void Publish<T>(T @event) where T : IEvent
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }
        }
    }
}
