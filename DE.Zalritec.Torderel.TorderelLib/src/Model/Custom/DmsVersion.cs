using System;
using System.Runtime.Serialization;

namespace DE.Zalritec.Torderel.TorderelLib.Model.Custom
{
    /// <summary>
    /// Carries DataMember attributes without a DataContract on the class; Newtonsoft does not
    /// honour them in that case, so the C# property names are used.
    /// </summary>
    public class DmsVersion
    {
        /// <summary>
        /// Gets or Sets Feature
        /// </summary>
        [DataMember(Name = "feature", EmitDefaultValue = false)]
        public string Feature { get; set; }

        /// <summary>
        /// Gets or Sets Version
        /// </summary>
        [DataMember(Name = "version", EmitDefaultValue = false)]
        public string Version { get; set; }

        /// <summary>
        /// Gets or Sets DataPath
        /// </summary>
        [DataMember(Name = "data_path", EmitDefaultValue = false)]
        public string DataPath { get; set; }

        /// <summary>
        /// Gets or Sets IsClientInstalled
        /// </summary>
        [DataMember(Name = "is_client_installed", EmitDefaultValue = false)]
        public bool IsClientInstalled { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }
    }
}
