/*
 * Appends leveled messages to one date-named file per day in a configured directory, and deletes
 * dated log files older than the expiration in days. Every write goes through AppendMessage under
 * a lock shared by all instances. Each write first purges expired files and then appends, so
 * cleanup happens as a side effect of logging. Each message is used as a format string together
 * with its args.
 */
using TORDALOR.CardPresent.Terminals.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TORDALOR.CardPresent.Logging
{
    internal class LogService : ILogService
    {
        private string logPath;
        private LogLevel maxVerbosity;
        /// <summary>
        /// Days to keep; a file whose date falls before now minus this many days is deleted on the
        /// next write.
        /// </summary>
        private int expiration;
        /// <summary>
        /// Static and set once, so every instance locks the same object.
        /// </summary>
        public static readonly object locker = new object();

        public LogService(string path, LogLevel logLevel, int expiration)
        {
            logPath = path;
            maxVerbosity = logLevel;
            this.expiration = expiration;
        }

        void ILogService.LogDebug(string message, params object[] args)
        {
            AppendMessage(LogLevel.Debug, message, args);
        }

        void ILogService.LogInfo(string message, params object[] args)
        {
            AppendMessage(LogLevel.Info, message, args);
        }

        void ILogService.LogError(string message, params object[] args)
        {
            AppendMessage(LogLevel.Error, message, args);
        }

        private void AppendMessage(LogLevel level, string message, params object[] args)
        {
            bool lockTaken = false;
            try
            {
                // lockTaken becomes true only once the lock is held, so the finally block releases
                // the monitor only when it was actually acquired.
                Monitor.Enter(locker, ref lockTaken);
                // A message is written when its level's value is not above the configured one, so
                // the order of LogLevel values decides which levels reach the file.
                if (level <= maxVerbosity)
                {
                    // Braces are parsed even when args is empty, and stray braces throw
                    // FormatException. The exception leaves through the finally block, so the lock
                    // is still released.
                    message = string.Format(message, args);
                    // Each line holds local time, a tab, the upper-case level name, a tab, the
                    // message, and CRLF.
                    message = string.Format("{0}\t{1}\t{2}\r\n", DateTime.Now, level.ToString().ToUpper(), message);
                    File.AppendAllText(GetFilePath(), message);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(locker);
                }
            }
        }

        private string GetFilePath()
        {
            // Purging runs on every write, inside the caller's lock, before the current file name
            // is built.
            PurgeLogs();
            // The name uses the local date, so a new file starts at local midnight.
            string fileName = string.Format("TORDALOR.CardPresent.{0}.log", DateTime.Now.ToString("yyyyMMdd"));
            return Path.Combine(logPath, fileName);
        }

        private void PurgeLogs()
        {
            foreach (string fileName in GetOldLogFiles())
            {
                try
                {
                    // A file that cannot be deleted, for example one still open, is left and tried
                    // again on the next write.
                    File.Delete(fileName);
                }
                catch (Exception) { }
            }
        }

        private List<string> GetOldLogFiles()
        {
            List<string> result = new List<string>();
            string[] files = Directory.GetFiles(logPath, "TORDALOR.CardPresent.*.log");
            foreach (string fileName in files)
            {
                try
                {
                    // Expects names like TORDALOR.CardPresent.20240131.log, so the date is the
                    // third dot-separated part.
                    string[] parts = Path.GetFileName(fileName).Split('.');
                    string dateValue = parts[2];
                    // Names whose third part is not an eight-digit date throw here and are skipped
                    // by the catch, so such files are never deleted.
                    int year = int.Parse(dateValue.Substring(0, 4));
                    int month = int.Parse(dateValue.Substring(4, 2));
                    int day = int.Parse(dateValue.Substring(6, 2));
                    DateTime dt = new DateTime(year, month, day);
                    // The file date is midnight of its day. With expiration 7 and a write at
                    // 15:00, the cutoff is 15:00 seven days earlier, so that day's file is already
                    // older and is deleted. This keeps seven daily files, today included.
                    if (dt < DateTime.Now.AddDays(expiration * -1))
                    {
                        result.Add(fileName);
                    }
                }
                catch (Exception) { }
            }
            return result;
        }
    }
}
