using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Models
{
    /// <summary>
    /// LorreTix is 1 here and 0 in the DocumentFolder enum of the same name, so convert between them
    /// by name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum InfrastructureType
    {
        [EnumMember(Value = "LorreTix")]
        LorreTix = 1,
        [EnumMember(Value = "Tenant")]
        Tenant = 2,
        [EnumMember(Value = "SignMe")]
        SignMe = 3,
        [EnumMember(Value = "Swisscom")]
        Swisscom = 4,
    }
}
