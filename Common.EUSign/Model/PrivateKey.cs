using Common.EUSign.Interfaces;
using Newtonsoft.Json;

namespace Common.EUSign.Model
{
    /// <summary>
    /// Private key file kept per login and server; Name is the ".dat" file name used for lookup,
    /// and an empty Password means none is remembered.
    /// </summary>
    public class PrivateKey: IKey
    {
        /// <summary>
        /// Property serialized to "LOGIN"
        /// </summary>
        [JsonProperty("LOGIN")]
        public string Login { get; set; }

        /// <summary>
        /// Property serialized to "NAME" (Key file name)
        /// </summary>
        [JsonProperty("NAME")]
        public string Name { get; set; }

        /// <summary>
        /// Property serialized to "KEYDATA"
        /// </summary>
        [JsonProperty("KEYDATA")]
        public byte[] KeyData { get; set; }

        /// <summary>
        /// Property serialized to "PASSWORD"
        /// </summary>
        [JsonProperty("PASSWORD")]
        public string Password { get; set; }

        /// <summary>
        /// Property serialized to "SERVERURL"
        /// </summary>
        [JsonProperty("SERVERURL")]
        public string ServerUrl { get; set; }
    }
}
