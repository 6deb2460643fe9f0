using System;

namespace VBECS.CQRS.Domain.Exception
{
    /// <summary>
    /// Thrown when the store holds no events for the aggregate asked for
    /// </summary>
    public class AggregateNotFoundException : System.Exception
    {
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="aggregateType">Type of the aggregate asked for</param>
        /// <param name="id">Id of the aggregate asked for</param>
        public AggregateNotFoundException(Type aggregateType, Guid id)
            : base($"Aggregate {id} of type {aggregateType?.FullName} was not found")
        {
        }
    }
}
