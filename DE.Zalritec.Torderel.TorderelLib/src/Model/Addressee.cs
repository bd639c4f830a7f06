/*
 * Data contract for an addressee read from JSON: ID, name fields, status and type enums written as
 * their EnumMember strings, and an optional communications list that AddressInformation.Fill
 * walks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    /// <summary>
    /// Addressee (natural or legal person) of the master data API; with expand=* it carries its
    /// communication data.
    /// </summary>
    [DataContract]
    public class Addressee
    {
        /// <summary>
        /// StringEnumConverter uses the EnumMember values, so status travels as the strings "1" and
        /// "2" rather than as numbers.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StatusEnum
        {
            [EnumMember(Value = "1")] _1 = 1,
            [EnumMember(Value = "2")] _2 = 2
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum TypeEnum
        {
            /// <summary>
            /// The wire values are "natural_person" and "legal_person", not the C# member names.
            /// </summary>
            [EnumMember(Value = "natural_person")] NatuerlichePersonEnum = 1,
            [EnumMember(Value = "legal_person")] JuristischePersonEnum = 2
        }

        /// <summary>
        /// EmitDefaultValue false makes Newtonsoft leave null members out when writing instead of
        /// emitting null.
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "firstname", EmitDefaultValue = false)]
        public string Firstname { get; set; }

        [DataMember(Name = "current_surname", EmitDefaultValue = false)]
        public string CurrentSurname { get; set; }

        [DataMember(Name = "current_company_name", EmitDefaultValue = false)]
        public string CurrentCompanyName { get; set; }

        /// <summary>
        /// 2 = active
        /// </summary>
        [DataMember(Name = "status", EmitDefaultValue = false)]
        public StatusEnum? Status { get; set; }

        [DataMember(Name = "type", EmitDefaultValue = false)]
        public TypeEnum? Type { get; set; }

        /// <summary>
        /// May be null; AddressInformation.Fill then takes only the names and ID.
        /// </summary>
        [DataMember(Name = "communications", EmitDefaultValue = false)]
        public List<Communication> Communications { get; set; }
    }
}
