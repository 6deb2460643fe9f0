using System;

namespace VBECS.CQRS.Domain
{
    /// <summary>
    /// Unit of work over aggregates: tracks the ones loaded or added and saves them together
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// Returns the tracked aggregate, or loads it from the repository and tracks it
        /// </summary>
        /// <typeparam name="T">Type of the aggregate</typeparam>
        /// <param name="id">Id of the aggregate</param>
        /// <exception cref="Exception.AggregateNotFoundException">The aggregate does not exist</exception>
        T Get<T>(Guid id) where T : AggregateRoot;

        /// <summary>
        /// Tracks a new aggregate so that the next Commit saves it
        /// </summary>
        /// <typeparam name="T">Type of the aggregate</typeparam>
        /// <param name="aggregate">The aggregate</param>
        void Add<T>(T aggregate) where T : AggregateRoot;

        /// <summary>
        /// Saves every tracked aggregate, then stops tracking them
        /// </summary>
        void Commit();
    }
}
