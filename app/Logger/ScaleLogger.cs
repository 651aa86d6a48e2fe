/*
 * Sends messages to named NLog loggers: text goes to "File Log Listener", and exceptions go to
 * "Event Log Listener" and then to the file logger, with every failure swallowed.
 */
using System;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.Logger
{
    public class ScaleLogger : ILogger
    {
        public void WriteLine(string message)
        {
            AddInfoLogToFile(message);
        }

        public void WriteLine(string format, params object[] args)
        {
            // string.Format runs before the try block, so a bad format string throws to the
            // caller.
            AddInfoLogToFile(string.Format(format, args));
        }

        public void LogError(Exception ex)
        {
            try
            {
                // This call has no catch of its own, so if it throws, the file write is skipped.
                AddErrorLogToEventViewer(ex);
                AddErrorLogToFile(ex);
            }
            catch (Exception)
            {
            }
        }

        private static void AddInfoLogToFile(string message)
        {
            try
            {
                GetLogger("File Log Listener").Info(message);
            }
            catch (Exception)
            {
            }
        }

        private static void AddErrorLogToFile(Exception ex)
        {
            try
            {
                GetLogger("File Log Listener").Error(ex);
            }
            catch (Exception)
            {
            }
        }

        private static void AddErrorLogToEventViewer(Exception ex)
        {
            GetLogger("Event Log Listener").Error(ex);
        }

        private static NLog.Logger GetLogger(string loggerName)
        {
            return NLog.LogManager.GetLogger(loggerName);
        }
    }
}
