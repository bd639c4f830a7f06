/*
 * User roles that Json.NET reads and writes as their EnumMember strings instead of numbers; values
 * start at 1, so the default value 0 names no member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Auth.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Role
    {
        [EnumMember(Value = "Portal")]
        Portal = 1,
        [EnumMember(Value = "Support")]
        Support = 2,
        [EnumMember(Value = "Billing")]
        Billing = 3,
        [EnumMember(Value = "DistributorSupport")]
        DistributorSupport = 4,
        [EnumMember(Value = "ResellerSupport")]
        ResellerSupport = 5
    }
}
