using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
    /// <summary>
    /// Representation of the different signature types of originator / sender.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum OriginatorSignatureType
    {
        /// <summary>
        /// Values run 0 to 4 by position, each one lower than in the apiv2 Models enum of the same
        /// name.
        /// </summary>
        Confirmation,
        Advanced,
        Qualified,
        AdvancedESeal,
        QualifiedESeal,
        /// <summary>
        /// Simple electronic signature; same wire name as SignatureType.Simple.
        /// </summary>
        Simple
    }
}
