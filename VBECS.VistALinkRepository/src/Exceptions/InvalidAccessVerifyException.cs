using System;

namespace VBECS.VistALinkRepository.Exceptions
{
    /// <summary>
    /// An exception that can be thrown by the VistALink repository when an invalid access or verify is detected.
    /// </summary>
    internal class InvalidAccessVerifyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidAccessVerifyException"/> class.
        /// </summary>
        /// <param name="message">Message returned from lower in the stack.</param>
        public InvalidAccessVerifyException(string message)
            : base(message)
        {
        }
    }
}
