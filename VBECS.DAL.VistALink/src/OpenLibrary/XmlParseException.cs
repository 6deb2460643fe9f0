using System;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents an exception that occurs when an xml document cannot be parsed into <b>VistALink</b> objects.
    /// </summary>
    public class XmlParseException : FlatMediumParseException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="message">Exception message string</param>
        public XmlParseException(string message) : base(message) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="message">Exception message string</param>
        /// <param name="inner">Inner exception</param>
        public XmlParseException(string message, Exception inner) : base(message, inner) { }
    }
}
