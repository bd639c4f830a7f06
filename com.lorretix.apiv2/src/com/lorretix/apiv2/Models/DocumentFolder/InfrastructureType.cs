using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
    /// <summary>
    /// The infrastructure types
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum InfrastructureType
    {
        /// <summary>
        /// Default value for employees of current LorreTix tenant.
        /// </summary>
        LorreTix = 0,
        /// <summary>
        /// Used for Signee only and uses tenant PKI.
        /// </summary>
        Tenant = 1,
        /// <summary>
        /// SignMe IDaaS.
        /// </summary>
        SignMe = 2,
        /// <summary>
        /// Swisscom Trust Services.
        /// </summary>
        Swisscom = 3,
    }
}
