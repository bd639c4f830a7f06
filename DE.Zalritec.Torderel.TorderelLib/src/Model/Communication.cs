/*
 * Maps one contact entry to the API's JSON through the DataMember names; with EmitDefaultValue
 * false, null members are left out when written.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    /// <summary>
    /// One communication entry (e-mail address or phone number) of an addressee.
    /// </summary>
    [DataContract]
    public class Communication
    {
        /// <summary>
        /// StringEnumConverter uses the EnumMember texts, so Email travels as "email" rather than
        /// 1.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum TypeEnum
        {
            [EnumMember(Value = "email")] Email = 1,
            [EnumMember(Value = "phone")] Phone = 2
        }

        [DataMember(Name = "type", EmitDefaultValue = false)]
        public TypeEnum? Type { get; set; }

        [DataMember(Name = "data_content", EmitDefaultValue = false)]
        public string DataContent { get; set; }

        [DataMember(Name = "note", EmitDefaultValue = false)]
        public string Note { get; set; }

        /// <summary>
        /// Nullable, so a missing field reads as null; an explicit false is still written.
        /// </summary>
        [DataMember(Name = "is_main_communication", EmitDefaultValue = false)]
        public bool? IsMainCommunication { get; set; }
    }
}
