namespace VBECS.CQRS.Domain.Factories
{
    /// <summary>
    /// Creates empty aggregates for the repository to rebuild from their events
    /// </summary>
    public interface IAggregateFactory
    {
        /// <summary>
        /// Creates an empty aggregate
        /// </summary>
        /// <typeparam name="T">Type of the aggregate</typeparam>
        T CreateAggregate<T>();
    }
}
