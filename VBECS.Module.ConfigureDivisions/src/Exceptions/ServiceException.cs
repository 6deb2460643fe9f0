/*
 * Exception raised when a service call reports a business error; it carries the message and,
 * optionally, the exception underneath it.
 */
using System;

namespace VBECS.Module.ConfigureDivisions.Exceptions
{
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message)
        {
        }

        public ServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
