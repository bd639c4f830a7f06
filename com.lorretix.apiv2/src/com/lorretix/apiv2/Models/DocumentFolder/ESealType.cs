using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
    /// <summary>
    /// The e-seal types
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum ESealType
    {
        /// <summary>
        /// No e-seal
        /// </summary>
        None = 0,
        /// <summary>
        /// With no EnumMember attributes, both converters write the member names, and a default
        /// value of 0 reads as None.
        /// </summary>
        AdvancedESeal = 1,
        /// <summary>
		///     Qualified ESeal
		/// </summary>
		QualifiedESeal = 2
    }
}
