using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using VBECS.CQRS.Events;

namespace VBECS.CQRS.Domain
{
    /// <summary>
    /// Base of the aggregates: records the events they raise and replays stored ones.
    /// An aggregate reacts to an event in its own (usually private) Apply(TheEventType) method;
    /// events without such a method are recorded or replayed without one.
    /// </summary>
    public abstract class AggregateRoot
    {
        private readonly List<IEvent> _changes = new List<IEvent>();

        /// <summary>
        /// Id of the aggregate
        /// </summary>
        public Guid Id { get; protected set; }

        /// <summary>
        /// Row version (SQL rowversion) the aggregate was read at; null when unknown
        /// </summary>
        public byte[] Version { get; protected set; }

        /// <summary>
        /// Returns the events raised since the aggregate was created or loaded, oldest first
        /// </summary>
        public IEvent[] GetUncommittedChanges()
        {
            return _changes.ToArray();
        }

        /// <summary>
        /// Forgets the raised events once they are saved
        /// </summary>
        public void MarkChangesAsCommitted()
        {
            _changes.Clear();
        }

        /// <summary>
        /// Rebuilds the aggregate from its stored events without recording them;
        /// Version becomes the last event's version
        /// </summary>
        /// <param name="history">The stored events, oldest first</param>
        public void LoadFromHistory(IEnumerable<IEvent> history)
        {
            if (history == null)
            {
                throw new ArgumentNullException(nameof(history));
            }

            IEvent last = null;
            foreach (var @event in history)
            {
                Apply(@event);
                last = @event;
            }

            if (last != null)
            {
                Version = last.Version;
            }
        }

        /// <summary>
        /// Applies a new event to the aggregate and records it to be saved
        /// </summary>
        /// <param name="event">The event; its Id is kept as given</param>
        protected void ApplyChange(IEvent @event)
        {
            Apply(@event);
            _changes.Add(@event);
        }

        private void Apply(IEvent @event)
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            var method = FindApplyMethod(@event.GetType());
            if (method == null)
            {
                return;
            }

            try
            {
                method.Invoke(this, new object[] { @event });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        private MethodInfo FindApplyMethod(Type eventType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                       BindingFlags.DeclaredOnly;

            for (var type = GetType(); type != null && type != typeof(AggregateRoot); type = type.BaseType)
            {
                var method = type.GetMethod("Apply", flags, null, new[] { eventType }, null);
                if (method != null)
                {
                    return method;
                }
            }

            return null;
        }
    }
}
