// Stand-in for Prism 6 (not served here): TextLogger, the default logger, writing lines to a TextWriter.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Prism.Logging
{
    /// <summary>
    /// Writes each message as one line, "CATEGORY: message. Priority: P. Timestamp:T.", to a
    /// <see cref="TextWriter"/>; by default to the debug output (through <see cref="Trace"/>).
    /// </summary>
    public class TextLogger : ILoggerFacade
    {
        private readonly TextWriter _writer;

        /// <summary>
        /// A logger writing to the debug output.
        /// </summary>
        public TextLogger()
            : this(new TraceWriter())
        {
        }

        /// <summary>
        /// A logger writing to <paramref name="writer"/>.
        /// </summary>
        public TextLogger(TextWriter writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        /// <inheritdoc />
        public void Log(string message, Category category, Priority priority)
        {
            var line = string.Format(CultureInfo.InvariantCulture, "{1}: {2}. Priority: {3}. Timestamp:{0:u}.",
                DateTime.Now, category.ToString().ToUpper(CultureInfo.InvariantCulture), message, priority);
            lock (_writer)
            {
                _writer.WriteLine(line);
            }
        }

        private sealed class TraceWriter : TextWriter
        {
            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                Trace.Write(value.ToString());
            }

            public override void Write(string value)
            {
                Trace.Write(value);
            }
        }
    }
}
