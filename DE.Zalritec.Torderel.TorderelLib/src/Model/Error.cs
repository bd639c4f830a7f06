/*
 * Reads the service's failure body into a description and extra messages; ToJson prints it
 * indented with the DataMember names and omits null members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    /// <summary>
    /// Error body the service sends with a failing status.
    /// </summary>
    [DataContract]
    public class Error
    {
        [DataMember(Name = "error_description", EmitDefaultValue = false)]
        public string ErrorDescription { get; set; }

        [DataMember(Name = "additional_messages", EmitDefaultValue = false)]
        public List<AdditionalMessage> AdditionalMessages { get; set; }

        /// <summary>
        /// Virtual, so a subclass can override the printed form.
        /// </summary>
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
