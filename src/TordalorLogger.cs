/*
 * Writes timestamped, severity-tagged lines to a per-day text file in a log folder beside the
 * executable. The public methods format the message on the caller's thread, then queue the write
 * as a task and return it without waiting. A process-local mutex lets those background writes
 * append one at a time, but lines queued close together may land in either order. A caller that
 * needs the line on disk must wait on the returned task, and I/O exceptions surface only through
 * that task.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace dalnotia
{
    public static class TordalorLogger
    {
        static private string logFolder = "log";
        static private Mutex mutexObj = new Mutex();

        public enum LoggerSeverity
        {
            LOGGER_INFORMATION = 0, LOGGER_WARNING = 1, LOGGER_ERROR = 2
        }

        static private void logRecord(LoggerSeverity severity, string message)
        {
            // The time is read once, so the line and the file name agree even when a write happens
            // across midnight.
            DateTime now = DateTime.Now;
            // Stays "[-]" only for a value outside the three enum members, such as an integer cast
            // to LoggerSeverity.
            string severityTag = "[-]";
            switch (severity)
            {
                case LoggerSeverity.LOGGER_INFORMATION:
                    severityTag = "[I]";
                    break;
                case LoggerSeverity.LOGGER_WARNING:
                    severityTag = "[W]";
                    break;
                case LoggerSeverity.LOGGER_ERROR:
                    severityTag = "[E]";
                    break;
            }

            // The tag comes first, then day.month.year and the time with milliseconds, then the
            // message. The file name uses year-month-day, so the files sort by date.
            string logLine = $"{severityTag} {now:dd.MM.yyyy HH:mm:ss.fff} {message}";
            string logFile = $@"{System.Windows.Forms.Application.StartupPath}\{logFolder}\{now:yyyy-MM-dd}.txt";
            mutexObj.WaitOne();
            // Released even when the folder or the file can't be written, so later lines still get in.
            try
            {
                System.IO.Directory.CreateDirectory(
                    $"{System.Windows.Forms.Application.StartupPath}\\{logFolder}");
                using (StreamWriter writer = File.AppendText(logFile))
                {
                    writer.WriteLine(logLine);
                }
            }
            finally
            {
                mutexObj.ReleaseMutex();
            }
        }

        static public Task LogInformation(string format, params object[] args)
        {
            // string.Format runs before the task starts, so a bad format string or too few
            // arguments throws FormatException to the caller synchronously.
            string message = string.Format(format, args);
            return Task.Factory.StartNew(() =>
            {
                logRecord(LoggerSeverity.LOGGER_INFORMATION, message);
            });
        }

        static public Task LogWarning(string format, params object[] args)
        {
            string message = string.Format(format, args);
            return Task.Factory.StartNew(() =>
            {
                logRecord(LoggerSeverity.LOGGER_WARNING, message);
            });
        }

        static public Task LogError(string format, params object[] args)
        {
            string message = string.Format(format, args);
            return Task.Factory.StartNew(() =>
            {
                logRecord(LoggerSeverity.LOGGER_ERROR, message);
            });
        }
    }
}
