/*
 * Carries only a relationship type's name from the API's JSON.
 */
using System.Runtime.Serialization;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    [DataContract]
    public class RelationshipType
    {
        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }
    }
}
