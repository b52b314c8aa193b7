// Stand-in for the Plugin.SimpleLogger package (not served by NuGet here): only the members the
// project calls. The log is one text file in the personal folder.
using System;
using System.IO;

namespace Plugin.SimpleLogger
{
    public static class CrossSimpleLogger
    {
        static readonly Lazy<ISimpleLogger> _current = new Lazy<ISimpleLogger>(() => new FileLogger(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "simplelogger.log")));

        public static ISimpleLogger Current => _current.Value;
    }

    public interface ISimpleLogger
    {
        /// <summary>
        /// The whole log; empty when nothing was logged.
        /// </summary>
        string GetAllLogContent();

        void PurgeLog();
    }

    internal class FileLogger : ISimpleLogger
    {
        readonly string _path;
        readonly object _lock = new object();

        public FileLogger(string path)
        {
            _path = path;
        }

        public string GetAllLogContent()
        {
            lock (_lock)
                return File.Exists(_path) ? File.ReadAllText(_path) : string.Empty;
        }

        public void PurgeLog()
        {
            lock (_lock)
                File.Delete(_path);
        }
    }
}
