using System;
using Shopping.Data;

namespace App.BO
{
    /// <summary>
    /// Error log of the shop code; writes through LogWriter at the error level, so the
    /// errorlogenabled setting turns it on.
    /// </summary>
    public static class AppLog
    {
        public enum LogMessageType
        {
            Error
        }

        public static void Write(string message, LogMessageType type, Exception ex, Type source)
        {
            LogWriter.LogWrite(LogWriter.Level.Error, message + source.FullName + ": " + ex);
        }
    }
}
