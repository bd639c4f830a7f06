/*
 * Here None is 1 and MobileTan is 2, while DocumentFolder.AuthenticationType uses 0 and 1, so
 * convert between them by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AuthenticationType
    {
        [EnumMember(Value = "None")]
        None = 1,
        [EnumMember(Value = "MobileTan")]
        MobileTan = 2,
    }
}
