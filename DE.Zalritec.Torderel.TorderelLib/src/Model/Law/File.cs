/*
 * JSON shapes for law-file data: a File with its case handlers and partner, and Party records that
 * point to a PartyRole and can nest further parties. JsonProperty maps each property to its
 * snake_case key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DE.Zalritec.Torderel.TorderelLib.Model.Law
{
    public class File
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("file_number")]
        public string FileNumber { get; set; }

        [JsonProperty("file_name")]
        public string FileName { get; set; }

        [JsonProperty("project_number")]
        public string ProjectNumber { get; set; }

        [JsonProperty("case_handlers")]
        public List<CaseHandler> CaseHandlers { get; set; }

        [JsonProperty("partner")]
        public Partner Partner { get; set; }
    }

    public class CaseHandler
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("employee_id")]
        public string EmployeeId { get; set; }
        /// <summary>
        /// Marks the primary handler among a file's case handlers; nothing in these classes checks
        /// how many are marked.
        /// </summary>
        [JsonProperty("primary_case_handler")]
        public bool PrimaryCaseHandler { get; set; }
    }

    public class Partner
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// Number is a non-nullable int, so a missing key leaves it at 0.
        /// </summary>
        [JsonProperty("number")]
        public int Number { get; set; }
        [JsonProperty("display_name")]
        public string DisplayName { get; set; }
        [JsonProperty("link")]
        public string Link { get; set; }
    }

    public class Party
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("party_role_id")]
        public string PartyRoleId { get; set; }

        [JsonProperty("party_role")]
        public PartyRole PartyRole { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        /// <summary>
        /// The JSON key is "address_id" while the property is AddresseeId; renaming the key breaks
        /// the mapping.
        /// </summary>
        [JsonProperty("address_id")]
        public string AddresseeId { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("party_name")]
        public string PartyName { get; set; }

        /// <summary>
        /// Parties nest recursively: each indirect party is itself a Party and may have its own
        /// IndirectParties.
        /// </summary>
        [JsonProperty("indirect_parties")]
        public List<Party> IndirectParties { get; set; }
    }

    public class PartyRole
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("number")]
        public int Number { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("short_name")]
        public string ShortName { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
