using System;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using OnCreatedSettings = com.lorretix.apiv2.Models.DocumentFolder.OnCreatedSettings;

namespace com.lorretix.apiv2.Models
{
    /// <summary>
    /// WorkflowIntent
    /// </summary>
    [DataContract]
    public class WorkflowIntent : IEquatable<WorkflowIntent>, IValidatableObject
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowIntent" /> class.
        /// </summary>
        [JsonConstructorAttribute]
        protected WorkflowIntent() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowIntent" /> class.
        /// </summary>
        /// <param name="createIntent">createIntent.</param>
        /// <param name="onCreatedSettings">onCreatedSettings.</param>
        public WorkflowIntent(WorkflowCreateIntent createIntent = default(WorkflowCreateIntent), OnCreatedSettings onCreatedSettings = default(OnCreatedSettings))
        {
            // Both parts are optional. A null OnCreatedSettings is left out of the JSON, because
            // its EmitDefaultValue is false.
            CreateIntent = createIntent;
            OnCreatedSettings = onCreatedSettings;
        }

        /// <summary>
        /// Gets or Sets CreateIntent
        /// </summary>
        [DataMember(Name = "createIntent", EmitDefaultValue = true)]
        public WorkflowCreateIntent CreateIntent { get; set; }

        /// <summary>
        /// Gets or Sets OnCreatedSettings
        /// </summary>
        [DataMember(Name = "onCreatedSettings", EmitDefaultValue = false)]
        public OnCreatedSettings OnCreatedSettings { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class WorkflowIntent {\n");
            sb.Append("  CreateIntent: ").Append(CreateIntent).Append("\n");
            sb.Append("  OnCreatedSettings: ").Append(OnCreatedSettings).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // With NullValueHandling.Ignore, null members such as a missing createIntent are
            // dropped rather than written as null. DefaultValueHandling.Include keeps false
            // booleans in the output. A member whose DataMember sets EmitDefaultValue to false
            // still uses its own ignore rule, which overrides this setting.
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Include
            };
            return JsonConvert.SerializeObject(this, settings);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // Any object that is not a WorkflowIntent becomes null and compares as unequal.
            return this.Equals(input as WorkflowIntent);
        }

        /// <summary>
        /// Returns true if WorkflowIntent instances are equal
        /// </summary>
        /// <param name="input">Instance of WorkflowIntent to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(WorkflowIntent input)
        {
            if (input == null)
                return false;

            // Equality of the nested intent is delegated to WorkflowCreateIntent.Equals. Two null
            // intents count as equal.
            var intentComparison = (this.CreateIntent == input.CreateIntent ||
                    (this.CreateIntent != null &&
                    this.CreateIntent.Equals(input.CreateIntent))
                );

            return intentComparison &&
                (this.OnCreatedSettings == input.OnCreatedSettings ||
                    (this.OnCreatedSettings != null &&
                    this.OnCreatedSettings.Equals(input.OnCreatedSettings))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // With both parts null, the hash is the seed 41. With one part set, it is 41 * 59
                // plus that part's hash, wrapping on overflow.
                int hashCode = 41;
                if (this.CreateIntent != null)
                    hashCode = hashCode * 59 + this.CreateIntent.GetHashCode();

                if (this.OnCreatedSettings != null)
                    hashCode = hashCode * 59 + this.OnCreatedSettings.GetHashCode();
                
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // No rule is checked here, so validation always succeeds.
            yield break;
        }
    }
}
