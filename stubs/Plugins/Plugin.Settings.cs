// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings, not served by NuGet here): only
// the members the project calls. The values are kept in one JSON file in the personal folder, so
// a setting survives a restart as it does on a phone. The store is created on first use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> _current = new Lazy<ISettings>(() => new FileSettings(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "settings.json")));

        public static ISettings Current => _current.Value;
    }

    /// <summary>
    /// Every value is stored as invariant text under its key; each change rewrites the file.
    /// The fileName argument (a separate preferences file on the device) is not used by the
    /// callers and is ignored.
    /// </summary>
    internal class FileSettings : ISettings
    {
        readonly string _path;
        readonly Dictionary<string, string> _values;
        readonly object _lock = new object();

        public FileSettings(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return get(key, out var text) ? text : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            return get(key, out var text) ? bool.Parse(text) : defaultValue;
        }

        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null)
        {
            return get(key, out var text) ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            return set(key, value);
        }

        public bool AddOrUpdateValue(string key, bool value, string fileName = null)
        {
            return set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null)
        {
            return set(key, value.ToString("o", CultureInfo.InvariantCulture));
        }

        bool get(string key, out string text)
        {
            lock (_lock)
                return _values.TryGetValue(key, out text) && text != null;
        }

        bool set(string key, string text)
        {
            lock (_lock)
            {
                _values[key] = text;
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonConvert.SerializeObject(_values, Formatting.Indented));
                return true;
            }
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);

        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);

        bool AddOrUpdateValue(string key, bool value, string fileName = null);

        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
    }
}
