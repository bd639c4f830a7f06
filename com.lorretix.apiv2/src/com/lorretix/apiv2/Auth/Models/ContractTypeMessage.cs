/*
 * Contract types that Json.NET reads and writes as their EnumMember strings instead of numbers;
 * values start at 1, so the default value 0 names no member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Auth.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ContractTypeMessage
    {
        [EnumMember(Value = "None")]
        None = 1,
        [EnumMember(Value = "Standard")]
        Standard = 2,
        [EnumMember(Value = "Premium")]
        Premium = 3,
        [EnumMember(Value = "Enterprise")]
        Enterprise = 4,
        [EnumMember(Value = "OnlineSubscription")]
        OnlineSubscription = 5,
    }
}
