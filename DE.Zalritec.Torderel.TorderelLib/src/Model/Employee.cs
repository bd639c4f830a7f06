/*
 * Maps an employee record of the master data JSON through its DataMember names; every member is a
 * string or nullable, so fields missing from a response stay null and are left out again when
 * written.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    /// <summary>
    /// Employee of the master data API; Name is given as "Surname, Firstname".
    /// </summary>
    [DataContract]
    public class Employee
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StatusEnum
        {
            /// <summary>
            /// The values 1 and 2 match the wire texts "1" and "2", which StringEnumConverter reads
            /// as _1 and _2, so (int)Status equals the number that was sent.
            /// </summary>
            [EnumMember(Value = "1")] _1 = 1,
            [EnumMember(Value = "2")] _2 = 2
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "email", EmitDefaultValue = false)]
        public string Email { get; set; }

        [DataMember(Name = "natural_person_id", EmitDefaultValue = false)]
        public string NaturalPersonId { get; set; }

        /// <summary>
        /// 2 = active
        /// </summary>
        [DataMember(Name = "status", EmitDefaultValue = false)]
        public StatusEnum? Status { get; set; }

        [DataMember(Name = "organization_name", EmitDefaultValue = false)]
        public string OrganizationName { get; set; }

        [DataMember(Name = "establishment_short_name", EmitDefaultValue = false)]
        public string EstablishmentShortName { get; set; }
    }
}
