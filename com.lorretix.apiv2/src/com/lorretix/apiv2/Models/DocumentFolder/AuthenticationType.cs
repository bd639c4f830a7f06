using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
    /// <summary>
    /// Represents the authentication type of a signer/witness.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum AuthenticationType
    {
        /// <summary>
        /// No authentication
        /// </summary>
        None,
        /// <summary>
        /// Authentication via SMS TAN
        /// </summary>
        MobileTan,
        /// <summary>
        /// Authentication via bank ID
        /// </summary>
        BankID,

        /// <summary>
        /// Password is 3 by position, and BankID must stay before it to keep that value. Both
        /// converters write the member name.
        /// </summary>
        Password,

        /// <summary>
        /// Authentication via a PIN sent by e-mail
        /// </summary>
        EmailPin
    }
}
