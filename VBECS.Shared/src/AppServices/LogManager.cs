/*
 * Hands out loggers that wrap log4net: the single LogManager holds a LoggerLocator, each of whose
 * GetLogger calls builds a new wrapper around the log4net logger of a type or name, and each
 * wrapper passes its calls on to that logger's method of the same level.
 */
using System;

namespace VBECS.Shared.AppServices {
    // Gives the loggers, over log4net
    public class LogManager {
        private static readonly LogManager InternalInstance = new LogManager();

        protected LogManager() {
            LoggerLocator = new LoggerLocator();
        }

        public static LogManager Instance() {
            return InternalInstance;
        }

        public LoggerLocator LoggerLocator { get; private set; }
    }

    // Finds the logger of a type or of a name (such as "SystemEvents")
    public class LoggerLocator {
        public ILogger GetLogger(Type type) {
            return new Log4NetLogger(log4net.LogManager.GetLogger(type));
        }

        public ILogger GetLogger(string name) {
            // Named loggers come from the log4net repository of the assembly that holds
            // LoggerLocator.
            return new Log4NetLogger(log4net.LogManager.GetLogger(typeof(LoggerLocator).Assembly, name));
        }
    }

    internal class Log4NetLogger : ILogger {
        private readonly log4net.ILog _log;

        public Log4NetLogger(log4net.ILog log) {
            _log = log;
        }

        public void Debug(string message) {
            _log.Debug(message);
        }

        public void Info(string message) {
            _log.Info(message);
        }

        public void Warn(string message) {
            _log.Warn(message);
        }

        public void Error(string message) {
            _log.Error(message);
        }

        public void Error(Exception exception) {
            // The exception's message becomes the log message, with the exception attached; a null
            // exception throws here.
            _log.Error(exception.Message, exception);
        }

        public void Error(string message, Exception exception) {
            _log.Error(message, exception);
        }
    }
}
