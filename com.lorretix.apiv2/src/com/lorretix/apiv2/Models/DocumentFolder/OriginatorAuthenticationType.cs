using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
    /// <summary>
    /// Represents the authentication type of originator / sender.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum OriginatorAuthenticationType
    {
        /// <summary>
        /// No authentication
        /// </summary>
        None,
        /// <summary>
        /// Authentication via SMS TAN
        /// </summary>
        MobileTan,
        /// <summary>
        /// Authentication via Password
        /// </summary>
        Password
    }
}
