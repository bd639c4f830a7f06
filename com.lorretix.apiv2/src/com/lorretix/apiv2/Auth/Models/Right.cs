/*
 * Permissions that Json.NET reads and writes as their EnumMember strings instead of numbers;
 * values start at 1, so the default value 0 names no member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Auth.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Right
    {
        [EnumMember(Value = "CreateScenario")]
        CreateScenario = 1,
        [EnumMember(Value = "ManageTenant")]
        ManageTenant = 2,
        [EnumMember(Value = "CreateScenarioBehalfOf")]
        CreateScenarioBehalfOf = 3,
        [EnumMember(Value = "TorderelConnector")]
        TorderelConnector = 4
    }
}
