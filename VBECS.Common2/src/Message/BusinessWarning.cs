using System;

namespace VBECS.Common2.Message
{
    public enum BusinessWarningEnum
    {
        Informational,
        Operational,
        Generic,
        UpdatedName,
        UpdatedDivisions
    }

    /// <summary>
    /// A warning raised while a service call succeeded; it is returned to the client in <see cref="Response.BusinessWarnings"/>.
    /// </summary>
    public class BusinessWarning
    {
        /// <summary>
        /// Stored as given; a single service call can return several warnings through Response.
        /// </summary>
        public BusinessWarning(BusinessWarningEnum type, String message)
        {
            Type = type;
            Message = message;
        }

        public BusinessWarningEnum Type { get; }
        public String Message { get; }
    }
}
