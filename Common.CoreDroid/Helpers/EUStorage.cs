/*
 * Stores the signature library's private keys as one JSON array in a file in the personal folder,
 * and is registered as the Xamarin.Forms dependency for EUStorageBase. Each public method takes
 * one static lock, reads the whole list, changes it in memory and writes the whole list back. A
 * key is identified by login, server and name, with the name compared ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.CoreDroid.Helpers;
using Common.EUSign.Interfaces;
using Common.EUSign.Model;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(EUStorage))]
namespace Common.CoreDroid.Helpers
{
    /// <summary>
    /// Private keys of the signature library, kept per login and server in one JSON file in the
    /// app's personal folder.
    /// </summary>
    public class EUStorage : EUStorageBase
    {
        /// <summary>
        /// Serializes read-modify-write between threads of this process only; being an in-memory
        /// object, it cannot order writes from another process.
        /// </summary>
        private static readonly object _lock = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "eusign_keys.json");

        /// <summary>
        /// A key with the same name (ignoring case) for the same login and server is replaced.
        /// </summary>
        public override void Save(PrivateKey privateKey)
        {
            lock (_lock)
            {
                var keys = readAll();
                // Removing before adding leaves one entry per login, server and name; e.g. saving
                // "Key1" after "KEY1" keeps only the new key.
                keys.RemoveAll(key => matches(key, privateKey.Name, privateKey.Login, privateKey.ServerUrl));
                keys.Add(privateKey);
                writeAll(keys);
            }
        }

        public override IEnumerable<PrivateKey> FindKeys(string login, string serverUrl)
        {
            lock (_lock)
            {
                // ToList runs the query while the lock is held, so callers get a finished list
                // rather than a lazy query. Login and server compare exactly, unlike the name in
                // matches.
                return readAll().Where(key => key.Login == login && key.ServerUrl == serverUrl).ToList();
            }
        }

        public override void Delete(string name, string login, string serverUrl)
        {
            lock (_lock)
            {
                var keys = readAll();
                // The file is rewritten only when a key was removed, so a missing file stays
                // missing.
                if (keys.RemoveAll(key => matches(key, name, login, serverUrl)) > 0)
                    writeAll(keys);
            }
        }

        private static bool matches(PrivateKey key, string name, string login, string serverUrl)
        {
            return key.Login == login && key.ServerUrl == serverUrl
                && string.Compare(key.Name, name, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static List<PrivateKey> readAll()
        {
            if (!File.Exists(FilePath))
                return new List<PrivateKey>();
            // A missing file, or one holding JSON null, reads as an empty list.
            return JsonConvert.DeserializeObject<List<PrivateKey>>(File.ReadAllText(FilePath)) ?? new List<PrivateKey>();
        }

        private static void writeAll(List<PrivateKey> keys)
        {
            // Replaces the whole file with the full list each time.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(keys));
        }
    }
}
