// Stand-in for Prism 6 (not served here): ILoggerFacade with its Category and Priority.
namespace Prism.Logging
{
    /// <summary>
    /// Kind of a log message.
    /// </summary>
    public enum Category
    {
        /// <summary>Debugging detail.</summary>
        Debug,

        /// <summary>An exception.</summary>
        Exception,

        /// <summary>Information.</summary>
        Info,

        /// <summary>A warning.</summary>
        Warn
    }

    /// <summary>
    /// Importance of a log message.
    /// </summary>
    public enum Priority
    {
        /// <summary>No priority.</summary>
        None = 0,

        /// <summary>High.</summary>
        High = 1,

        /// <summary>Medium.</summary>
        Medium,

        /// <summary>Low.</summary>
        Low
    }

    /// <summary>
    /// The logger the application and its modules write to.
    /// </summary>
    public interface ILoggerFacade
    {
        /// <summary>
        /// Writes a message.
        /// </summary>
        void Log(string message, Category category, Priority priority);
    }
}
