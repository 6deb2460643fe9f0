using System;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// This class represents an exception that occurs when a string cannot be parsed.
    /// </summary>
    public class StringParseException : FlatMediumParseException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        public StringParseException() : base() { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="message">Exception message string</param>
        public StringParseException(string message) : base(message) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="message">Exception message string</param>
        /// <param name="inner">Inner exception</param>
        public StringParseException(string message, Exception inner) : base(message, inner) { }
    }
}
