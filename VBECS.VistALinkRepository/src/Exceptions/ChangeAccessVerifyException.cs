using System;

namespace VBECS.VistALinkRepository.Exceptions
{
    /// <summary>
    /// An exception that can be thrown by the VistALink repository when a user request to 
    /// change their access and verify code fails.
    /// </summary>
    internal class ChangeAccessVerifyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeAccessVerifyException"/> class.
        /// </summary>
        public ChangeAccessVerifyException()
            : base("VistA asks for the verify code to be changed")
        {
        }
    }
}
