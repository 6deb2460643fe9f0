using System;

namespace VBECS.Shared.AppServices {
    // The logger every VBECS part writes to
    public interface ILogger {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(Exception exception);
        void Error(string message, Exception exception);
    }
}
