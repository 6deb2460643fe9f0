using System;

namespace VBECS.CQRS.Domain.Exception
{
    /// <summary>
    /// Thrown when an aggregate type has no constructor the aggregate factory can call
    /// </summary>
    public class MissingParameterLessConstructorException : System.Exception
    {
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="type">Type of the aggregate</param>
        public MissingParameterLessConstructorException(Type type)
            : base($"{type?.FullName} has no constructor the aggregate factory can call")
        {
        }
    }
}
