using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DE.Zalritec.Torderel.TorderelLib.Client
{
    /// <summary>
    /// Used to serialize/deserialize Json datetime without timezones correctly 
    /// (not UTC time)
    /// </summary>
    public class SwaggerDateConverter : IsoDateTimeConverter
    {
        public SwaggerDateConverter()
        {
            // Date only, no time or zone, e.g. 2020-01-31 reads as midnight unspecified kind.
            base.DateTimeFormat = "yyyy-MM-dd";
        }
    }
}
