// Stand-in for Prism 6 (not served here): EventBase, PubSubEvent<TPayload>, ThreadOption and SubscriptionToken.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    /// <summary>
    /// Base of the events handed out by <see cref="IEventAggregator"/>.
    /// </summary>
    public abstract class EventBase
    {
    }

    /// <summary>
    /// The thread a subscriber is called on.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>The publisher's thread, during <c>Publish</c>.</summary>
        PublisherThread,

        /// <summary>Posted to the synchronization context of the subscribing thread (the UI thread), or called directly when it had none.</summary>
        UIThread,

        /// <summary>A thread-pool thread.</summary>
        BackgroundThread
    }

    /// <summary>
    /// Identifies one subscription.
    /// </summary>
    public sealed class SubscriptionToken
    {
    }

    /// <summary>
    /// An event carrying a <typeparamref name="TPayload"/> to its subscribers. Subscribers are held
    /// strongly, in subscription order.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Subscribes an action called on the publisher's thread.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        /// <summary>
        /// Subscribes an action called on the thread <paramref name="threadOption"/> names.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var subscription = new Subscription(action, threadOption, SynchronizationContext.Current);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        /// <summary>
        /// Calls every subscriber with the payload.
        /// </summary>
        public void Publish(TPayload payload)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }

            foreach (var subscription in subscriptions)
            {
                subscription.Invoke(payload);
            }
        }

        private sealed class Subscription
        {
            private readonly Action<TPayload> _action;
            private readonly ThreadOption _threadOption;
            private readonly SynchronizationContext _context;

            public Subscription(Action<TPayload> action, ThreadOption threadOption, SynchronizationContext context)
            {
                _action = action;
                _threadOption = threadOption;
                _context = context;
            }

            public SubscriptionToken Token { get; } = new SubscriptionToken();

            public void Invoke(TPayload payload)
            {
                switch (_threadOption)
                {
                    case ThreadOption.UIThread when _context != null:
                        _context.Post(state => _action(payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(state => _action(payload));
                        break;
                    default:
                        _action(payload);
                        break;
                }
            }
        }
    }
}
