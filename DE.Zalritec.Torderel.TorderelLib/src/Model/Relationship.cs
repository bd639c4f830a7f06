using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    /// <summary>
    /// Relationship of an addressee (has_addressee) to another addressee (is_addressee); Name is
    /// the relationship type's name.
    /// </summary>
    [DataContract]
    public class Relationship
    {
        /// <summary>
        /// 1 = natural person, 2 = legal person
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum IsAddresseeTypeEnum
        {
            [EnumMember(Value = "1")] _1 = 1,
            [EnumMember(Value = "2")] _2 = 2
        }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "is_addressee_id", EmitDefaultValue = false)]
        public string IsAddresseeId { get; set; }

        [DataMember(Name = "is_addressee_display_name", EmitDefaultValue = false)]
        public string IsAddresseeDisplayName { get; set; }

        [DataMember(Name = "is_addressee_type", EmitDefaultValue = false)]
        public IsAddresseeTypeEnum? IsAddresseeType { get; set; }
    }
}
