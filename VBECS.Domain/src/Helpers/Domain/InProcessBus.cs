/*
 * Sends each published event synchronously, on the caller's thread, to every injected handler
 * whose CanHandle accepts it, in array order. An exception from a handler stops dispatch and
 * reaches the publisher.
 */
using System.Collections.Generic;
using VBECS.CQRS.Events;
using VBECS.CQRS.Messages;

namespace VBECS.Domain.Helpers.Domain
{
    public class InProcessBus : IEventPublisher
    {
        [System.ThreadStatic]
        static List<System.Delegate> _actions;

        private readonly IEnumerable<IHandles> _handlers;

        public InProcessBus(IHandles[] handlers)
        {
            _handlers = handlers;
        }

        public static void ClearCallbacks()
        {
            _actions = null;
        }

        public void Publish<T>(T @event) where T : IEvent
        {
            // A null handler array makes publishing do nothing.
            if (_handlers != null)
                foreach (var handler in _handlers)
                {
                    if (handler.CanHandle(@event))
                        handler.Handle(@event);
                }
        }
    }
}
