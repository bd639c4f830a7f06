/*
 * Json.NET reads and writes these as their EnumMember strings; values start at 1, and Simple comes
 * last as 7 while DocumentFolder.SignatureType puts it at 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SignatureType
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
        /// <summary>
        /// Information is 6 here but 7 in the DocumentFolder enum, whose 6 is QualifiedESeal, so a
        /// numeric cast would pick the wrong member.
        /// </summary>
        [EnumMember(Value = "Information")]
        Information = 6,
        /// <summary>Simple electronic signature; same wire name as DocumentFolder.SignatureType.Simple.</summary>
        [EnumMember(Value = "Simple")]
        Simple = 7
    }
}
