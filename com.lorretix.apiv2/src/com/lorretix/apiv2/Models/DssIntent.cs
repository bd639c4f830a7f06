using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace com.lorretix.apiv2.Models
{
    /// <summary>
    /// A single signature by the logged-in user on one document (POST intents/dss).
    /// </summary>
    [DataContract]
    public class DssIntent
    {
        [DataMember(Name = "documentContentBase64")]
        public string DocumentContentBase64 { get; set; }

        [DataMember(Name = "documentName")]
        public string DocumentName { get; set; }

        [DataMember(Name = "onCompletedSettings", EmitDefaultValue = false)]
        public OnCompletedSettings OnCompletedSettings { get; set; }

        [DataMember(Name = "visualSignature", EmitDefaultValue = false)]
        public VisualSignature VisualSignature { get; set; }

        /// <summary>
        /// Null members are left out, as in WorkflowIntent.ToJson.
        /// </summary>
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            });
        }
    }

    /// <summary>
    /// What the web app shows once the signature is done, and where its button leads.
    /// </summary>
    [DataContract]
    public class OnCompletedSettings
    {
        [DataMember(Name = "buttonText", EmitDefaultValue = false)]
        public Translations ButtonText { get; set; }

        [DataMember(Name = "onButtonClickedText", EmitDefaultValue = false)]
        public Translations OnButtonClickedText { get; set; }

        [DataMember(Name = "url", EmitDefaultValue = false)]
        public string Url { get; set; }
    }

    /// <summary>
    /// A text shown in the web app; DefaultText is used for every culture without its own text.
    /// </summary>
    [DataContract]
    public class Translations
    {
        public Translations() { }

        public Translations(string defaultText)
        {
            DefaultText = defaultText;
        }

        [DataMember(Name = "defaultText")]
        public string DefaultText { get; set; }
    }
}
