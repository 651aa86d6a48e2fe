/*
 * Logging for plain lines, composite-format lines with arguments, and exceptions.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface ILogger
    {
        void WriteLine(string message);

        void WriteLine(string format, params object[] args);

        void LogError(Exception ex);
    }
}
