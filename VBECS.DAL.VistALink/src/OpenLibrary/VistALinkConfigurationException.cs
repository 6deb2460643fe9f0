using System;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents an exception that occurs when <b>VistALink</b> library cannot parse an xml string due to the configuration
    /// error.
    /// </summary>
    public class VistALinkConfigurationException : FlatMediumParseException
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        public VistALinkConfigurationException() : base() { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="message">Exception message string</param>
        public VistALinkConfigurationException(string message) : base(message) { }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="message">Exception message string</param>
        /// <param name="innerException">Inner exception</param>
        public VistALinkConfigurationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
