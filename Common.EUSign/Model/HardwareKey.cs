using Common.EUSign.Interfaces;
using Newtonsoft.Json;

namespace Common.EUSign.Model
{
	/// <summary>
	/// USB token chosen in settings; stored as JSON under the upper-case names below.
	/// </summary>
	public class HardwareKey: IKey
	{
	    /// <summary>
        /// Property serialized to "TYPEINDEX"
        /// </summary>
		[JsonProperty("TYPEINDEX")]
		public int TypeIndex { get; set; }

	    /// <summary>
        /// Property serialized to "DEVICEINDEX"
        /// </summary>
		[JsonProperty("DEVICEINDEX")]
		public int DeviceIndex { get; set; }

	    /// <summary>
        /// Property serialized to "NAME"
        /// </summary>
		[JsonProperty("NAME")]
		public string Name { get; set; }
	}
}
