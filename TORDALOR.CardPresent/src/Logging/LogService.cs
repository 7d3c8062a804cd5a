/*
 * Writes log lines from two sources into one daily file. Calls made through ILogger are tagged
 * API, and calls through the terminal ILogService are tagged MOD. Each write takes a static lock,
 * drops messages above the configured verbosity, formats the line and appends it to the file for
 * the current date. Before each append it deletes dated log files older than the expiration,
 * skipping any file it cannot parse or delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using t = TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.CardPresent.Logging
{
    internal class LogService : ILogger, t.ILogService
    {
        private string logPath;
        private LogLevel maxVerbosity;
        /// <summary>
        /// Number of days a log file is kept, measured by GetOldLogFiles.
        /// </summary>
        private int expiration;
        // The lock object is static and set once, so every instance holds the same lock.
        public static readonly object locker = new object();

        public LogService(string path, LogLevel logLevel, int expiration)
        {
            logPath = path;
            maxVerbosity = logLevel;
            this.expiration = expiration;
        }

        void ILogger.LogDebug(string message, params object[] args)
        {
            AppendMessage(LogLevel.Debug, "API", message, args);
        }

        void ILogger.LogInfo(string message, params object[] args)
        {
            AppendMessage(LogLevel.Info, "API", message, args);
        }

        void ILogger.LogError(string message, params object[] args)
        {
            AppendMessage(LogLevel.Error, "API", message, args);
        }

        void t.ILogService.LogDebug(string message, params object[] args)
        {
            AppendMessage(LogLevel.Debug, "MOD", message, args);
        }

        void t.ILogService.LogInfo(string message, params object[] args)
        {
            AppendMessage(LogLevel.Info, "MOD", message, args);
        }

        void t.ILogService.LogError(string message, params object[] args)
        {
            AppendMessage(LogLevel.Error, "MOD", message, args);
        }

        private void AppendMessage(LogLevel level, string source, string message, params object[] args)
        {
            lock (locker)
            {
                // A message is written only when its level value is not greater than maxVerbosity.
                // The check sits inside the lock, so dropped messages still wait for it.
                if (level > maxVerbosity)
                    return;

                // The message is a composite format string, so literal braces in it must be
                // doubled or string.Format throws.
                message = string.Format(message, args);
                // Each line holds local time, upper-cased level, source tag and text, separated by
                // tabs and ended with CRLF.
                message = string.Format("{0}\t{1}\t{2}\t{3}\r\n", DateTime.Now, level.ToString().ToUpper(), source, message);

                File.AppendAllText(GetFilePath(), message);
            }
        }

        private string GetFilePath()
        {
            // Purging runs on every write, so each logged message also lists the log directory.
            PurgeLogs();

            // File name is e.g. "TORDALOR.CardPresent.20240115.log"; the date is the third
            // dot-separated part, which GetOldLogFiles relies on.
            var filePrefix = string.Format("TORDALOR.CardPresent.{0}.log", DateTime.Now.ToString("yyyyMMdd"));
            return Path.Combine(logPath, filePrefix);
        }

        private void PurgeLogs()
        {
            foreach(string oldFile in GetOldLogFiles())
            {
                try
                {
                    File.Delete(oldFile);
                }
                catch { }
            }
        }

        private List<string> GetOldLogFiles()
        {
            var logFiles = new List<string>();
            string[] files = Directory.GetFiles(logPath, "TORDALOR.CardPresent.*.log");

            foreach(string file in files)
            {
                try
                {
                    string[] fileSplit = Path.GetFileName(file).Split('.');
                    // Reads the third dot-separated part as yyyyMMdd. A part that is too short,
                    // not numeric or an impossible date throws and the empty catch skips it.
                    string dateString = fileSplit[2];
                    int year = int.Parse(dateString.Substring(0, 4));
                    int month = int.Parse(dateString.Substring(4, 2));
                    int day = int.Parse(dateString.Substring(6, 2));
                    DateTime logDate = new DateTime(year, month, day);

                    // Includes the time of day: with expiration 7 at noon on the 15th, the cutoff
                    // is noon on the 8th, so a file dated the 8th (midnight) is deleted.
                    if (logDate < DateTime.Now.AddDays(expiration * -1))
                        logFiles.Add(file);
                }
                catch {}
            }

            return logFiles;
        }
    }
}
