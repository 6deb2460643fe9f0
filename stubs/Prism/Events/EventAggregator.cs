// Stand-in for Prism 6 (not served here): IEventAggregator and EventAggregator, one event instance per event type.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// Hands out the single instance of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// The instance of <typeparamref name="TEvent"/>, created on first request.
        /// </summary>
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    /// <summary>
    /// Keeps one instance per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        /// <inheritdoc />
        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var existing))
                {
                    existing = new TEvent();
                    _events.Add(typeof(TEvent), existing);
                }

                return (TEvent)existing;
            }
        }
    }
}
