/*
 * Json.NET writes these as their EnumMember strings; values are 1 to 5, one above the
 * DocumentFolder enum, which also has Simple, a member with no counterpart here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OriginatorSignatureType
    {
        [EnumMember(Value = "Confirmation")]
        Confirmation = 1,
        [EnumMember(Value = "Advanced")]
        Advanced = 2,
        [EnumMember(Value = "Qualified")]
        Qualified = 3,
        [EnumMember(Value = "AdvancedESeal")]
        AdvancedESeal = 4,
        [EnumMember(Value = "QualifiedESeal")]
        QualifiedESeal = 5,
    }
}
