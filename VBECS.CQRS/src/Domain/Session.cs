using System;
using System.Collections.Generic;

namespace VBECS.CQRS.Domain
{
    /// <summary>
    /// Session that saves its aggregates through a repository, in the order they were first tracked.
    /// An aggregate is saved as the type it was added or loaded as.
    /// </summary>
    public class Session : ISession
    {
        private readonly IRepository _repository;
        private readonly List<TrackedAggregate> _tracked = new List<TrackedAggregate>();

        /// <summary>
        /// Creates the session
        /// </summary>
        /// <param name="repository">Loads and saves the aggregates</param>
        public Session(IRepository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            _repository = repository;
        }

        /// <summary>
        /// Returns the tracked aggregate, or loads it from the repository and tracks it
        /// </summary>
        /// <typeparam name="T">Type of the aggregate</typeparam>
        /// <param name="id">Id of the aggregate</param>
        public T Get<T>(Guid id) where T : AggregateRoot
        {
            var tracked = Find(typeof(T), id);
            if (tracked != null)
            {
                return (T)tracked.Aggregate;
            }

            var aggregate = _repository.Get<T>(id);
            Track(aggregate, id);
            return aggregate;
        }

        /// <summary>
        /// Tracks a new aggregate so that the next Commit saves it
        /// </summary>
        /// <typeparam name="T">Type of the aggregate</typeparam>
        /// <param name="aggregate">The aggregate</param>
        /// <exception cref="InvalidOperationException">Another instance with the same type and id is tracked</exception>
        public void Add<T>(T aggregate) where T : AggregateRoot
        {
            if (aggregate == null)
            {
                throw new ArgumentNullException(nameof(aggregate));
            }

            var tracked = Find(typeof(T), aggregate.Id);
            if (tracked != null)
            {
                if (ReferenceEquals(tracked.Aggregate, aggregate))
                {
                    return;
                }

                throw new InvalidOperationException(
                    $"Another {typeof(T).Name} with id {aggregate.Id} is already tracked by this session");
            }

            Track(aggregate, aggregate.Id);
        }

        /// <summary>
        /// Stops tracking every aggregate, then saves each one.
        /// If a save fails, the session is left empty, so a retry loads the aggregates again.
        /// </summary>
        public void Commit()
        {
            var toSave = _tracked.ToArray();
            _tracked.Clear();

            foreach (var tracked in toSave)
            {
                tracked.Save();
            }
        }

        private TrackedAggregate Find(Type type, Guid id)
        {
            return _tracked.Find(x => x.Type == type && x.Id == id);
        }

        private void Track<T>(T aggregate, Guid id) where T : AggregateRoot
        {
            _tracked.Add(new TrackedAggregate(typeof(T), id, aggregate, () => _repository.Save(aggregate)));
        }

        private class TrackedAggregate
        {
            public TrackedAggregate(Type type, Guid id, AggregateRoot aggregate, Action save)
            {
                Type = type;
                Id = id;
                Aggregate = aggregate;
                Save = save;
            }

            public Type Type { get; }
            public Guid Id { get; }
            public AggregateRoot Aggregate { get; }
            public Action Save { get; }
        }
    }
}
