using Newtonsoft.Json.Converters;

namespace Common.Core.Converters
{
    /// <summary>
    /// Writes dates as yyyy-MM-ddTHH:mm:ss, the form the web service takes.
    /// </summary>
    public class JsonDateTimeConverter : IsoDateTimeConverter
    {
        public JsonDateTimeConverter()
        {
            DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        }
    }
}
