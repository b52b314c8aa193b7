using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.EUSign.Model
{
    /// <summary>
    /// Certification authority entry read from the bundled CAs.json and stored as JSON in settings;
    /// the JSON names must match that file.
    /// </summary>
    public class KCC
    {
        // Serialized property called issuerCNs
        [JsonProperty("issuerCNs")]
        public List<string> Names { get; set; }

        // Serialized property called address
        [JsonProperty("address")]
        public string Address { get; set; }

        // Serialized property called cmpAddress
        [JsonProperty("cmpAddress")]
        public string CmpAddress { get; set; }

        // Serialized property called cmpAddressPort
        [JsonProperty("cmpAddressPort")]
        public string CmpPort { get; set; }

        // Serialized property called tspAddress
        [JsonProperty("tspAddress")]
        public string TspAddress { get; set; }

        // Serialized property called tspAddressPort
        [JsonProperty("tspAddressPort")]
        public string TspPort { get; set; }

        // Serialized property called ocspAccessPointAddress
        [JsonProperty("ocspAccessPointAddress")]
        public string OcspAccessPointAddress { get; set; }

        // Serialized property called ocspAccessPointPort
        [JsonProperty("ocspAccessPointPort")]
        public string ocspAccessPointPort { get; set; }

        // Serialized property called certsInKey
        [JsonProperty("certsInKey")]
        public bool certsInKey { get; set; }

	}
}
