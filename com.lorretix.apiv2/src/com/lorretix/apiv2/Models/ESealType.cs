/*
 * Values run one above those in DocumentFolder.ESealType, where None is 0 and AdvancedESeal is 1,
 * so convert by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESealType
    {
        [EnumMember(Value = "None")]
        None = 1,
        [EnumMember(Value = "AdvancedESeal")]
        AdvancedESeal = 2,
        [EnumMember(Value = "QualifiedESeal")]
        QualifiedESeal = 3,
    }
}
