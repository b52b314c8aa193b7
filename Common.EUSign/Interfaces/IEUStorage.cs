using System.Collections.Generic;
using System.Linq;
using Common.EUSign.Model;

namespace Common.EUSign.Interfaces
{
    public abstract class EUStorageBase: IEUStorage
    {
        /// <summary>
        /// Save private key to storage
        /// </summary>
        /// <param name="privateKey">Private key to store.</param>
        public abstract void Save(PrivateKey privateKey);

        ///<summary>
        ///Find all keys by login and server
        /// </summary>
        public abstract IEnumerable<PrivateKey> FindKeys(string login, string serverUrl);

        /// <summary>
        /// Find a key by his parameters and get a first one
        /// </summary>
        public PrivateKey FindKey(string name, string login, string serverUrl)
        {
            // A null key list from FindKeys yields null rather than an exception.
            var keys = FindKeys(login, serverUrl)?.ToList();
            if (keys == null)
                return null;
            // Names match ignoring case, so "Key.dat" and "key.dat" count as the same key.
            return keys.FirstOrDefault(key => string.Compare(key.Name, name, System.StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Finds the first available key, if exists
        /// </summary>
        public PrivateKey FindKey(string login, string serverUrl)
        {
            // Returns whichever key the store lists first; order depends on the platform
            // implementation.
            var keys = FindKeys(login, serverUrl);
            if (keys == null)
                return null;
            return keys.FirstOrDefault();
        }
        
        public abstract void Delete(string name, string login, string serverUrl);
    }

    /// <summary>
    /// Representation of platform specific storage.
    /// </summary>
    public interface IEUStorage
    {
        /// <summary>
        /// Save private key to storage
        /// </summary>
        /// <param name="privateKey">Private key to store.</param>
        void Save(PrivateKey privateKey);

        /// <summary>
        /// Find a key by his parameters
        /// </summary>
        PrivateKey FindKey(string name, string login, string serverUrl);

        /// <summary>
        /// Finds the first available key, if exists
        /// </summary> 
        PrivateKey FindKey(string login, string serverUrl);

        ///<summary>
        ///Find all keys by login and server
        /// </summary>
        IEnumerable<PrivateKey> FindKeys(string login, string serverUrl);

        /// <summary>
        /// Delete key by his parameters
        /// </summary>
        void Delete(string name, string login, string serverUrl);
    }
}
