using System;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents an exception when <b>VistALink</b> internal critical failure occured.
    /// </summary>
    public class VistALinkException : ApplicationException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        protected VistALinkException() : base() { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="message">Exception message string</param>
        public VistALinkException(string message) : base(message) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="message">Exception message string</param>
        /// <param name="innerException">Inner exception</param>
        public VistALinkException(string message, Exception innerException) : base(message, innerException) { }
    }
}
