using System;
using System.IO;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    /// <summary>
    /// The application's event log: one text file in the personal folder, written only while
    /// Settings.IsLoggingEnabled is on.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _lock = new object();

        private static string logFilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "events.log"); }
        }

        public static void WriteToLog(string action, string status, string details = "")
        {
            if (!Settings.IsLoggingEnabled)
                return;

            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, action, status);
            if (!string.IsNullOrEmpty(details))
                line += " " + details;

            lock (_lock)
            {
                File.AppendAllText(logFilePath, line + Environment.NewLine);
            }
        }

        public static void WriteToLog(Exception exception)
        {
            WriteToLog(exception.GetType().Name, exception.Message, exception.StackTrace);
        }

        /// <summary>
        /// Sends the log to the server; once the server has it, the file starts afresh.
        /// </summary>
        public static async void UploadLogActions()
        {
            string text;
            lock (_lock)
            {
                text = File.Exists(logFilePath) ? File.ReadAllText(logFilePath) : string.Empty;
            }
            if (string.IsNullOrEmpty(text))
                return;

            var reply = await WebServiceHelper.Execute("UPLOADLOG", new { TEXT = text });
            if (reply != "true")
                return;

            lock (_lock)
            {
                // Only the part that was sent is removed; lines written meanwhile stay.
                var current = File.ReadAllText(logFilePath);
                if (current.StartsWith(text))
                    File.WriteAllText(logFilePath, current.Substring(text.Length));
            }
        }
    }
}
