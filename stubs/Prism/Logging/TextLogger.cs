// Stand-in for Prism 6 (not served here): TextLogger, the default logger, writing lines to the debug output.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Prism.Logging
{
    /// <summary>
    /// Writes each message as one line, "CATEGORY: message. Priority: P. Timestamp:T.", to the debug output (through <see cref="Trace"/>).
    /// </summary>
    public class TextLogger : ILoggerFacade
    {
        /// <inheritdoc />
        public void Log(string message, Category category, Priority priority)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{1}: {2}. Priority: {3}. Timestamp:{0:u}.",
                DateTime.Now, category.ToString().ToUpper(CultureInfo.InvariantCulture), message, priority));
        }
    }
}
