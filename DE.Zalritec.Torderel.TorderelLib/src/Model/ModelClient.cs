/*
 * Maps a client record of the master data JSON; it keeps the ids of the related organization,
 * establishment and natural or legal person as strings.
 */
using System.Runtime.Serialization;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    /// <summary>
    /// Client (Mandant) of the master data API.
    /// </summary>
    [DataContract]
    public class ModelClient
    {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// A nullable long: a missing number stays null instead of 0 and is left out when written,
        /// and values above the int range still fit.
        /// </summary>
        [DataMember(Name = "number", EmitDefaultValue = false)]
        public long? Number { get; set; }

        [DataMember(Name = "organization_id", EmitDefaultValue = false)]
        public string OrganizationId { get; set; }

        [DataMember(Name = "establishment_id", EmitDefaultValue = false)]
        public string EstablishmentId { get; set; }

        [DataMember(Name = "natural_person_id", EmitDefaultValue = false)]
        public string NaturalPersonId { get; set; }

        [DataMember(Name = "legal_person_id", EmitDefaultValue = false)]
        public string LegalPersonId { get; set; }
    }
}
