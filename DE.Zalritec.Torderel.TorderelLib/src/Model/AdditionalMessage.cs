/*
 * Data-contract model of one extra message with an id, an optional description and help link, and
 * a severity. Newtonsoft.Json serializes it under the DataMember names, such as help_uri, and
 * writes the severity as a string. The public constructor requires a non-null id, while the
 * protected one lets the JSON deserializer build instances without that check. Equality and the
 * hash code both cover all four properties, so equal messages hash alike.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    [DataContract]
    public class AdditionalMessage : IEquatable<AdditionalMessage>, IValidatableObject
    {
        /// <summary>
        /// StringEnumConverter writes the EnumMember values, so Warning appears in JSON as
        /// "warning" rather than 2.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum SeverityEnum
        {
            [EnumMemberAttribute(Value = "error")]
            Error = 1,
            [EnumMemberAttribute(Value = "warning")]
            Warning = 2,
            [EnumMemberAttribute(Value = "information")]
            Information = 3
        }
        [DataMember(Name="severity", EmitDefaultValue=false)]
        public SeverityEnum Severity { get; set; }
        /// <summary>
        /// Marked as the JSON constructor, so deserialization creates the object without the id
        /// check and then fills the properties from the payload.
        /// </summary>
        [JsonConstructorAttribute]
        protected AdditionalMessage() { }
        public AdditionalMessage(string id = default(string), string description = default(string), string helpUri = default(string), SeverityEnum severity = default(SeverityEnum))
        {

            // Only null is rejected; an empty id passes and is stored as given.
            if (id == null)
            {
                throw new System.IO.InvalidDataException("id is a required property for AdditionalMessage and cannot be null");
            }
            else
            {
                this.Id = id;
            }
            this.Severity = severity;
            this.Description = description;
            this.HelpUri = helpUri;
        }


        /// <summary>
        /// With EmitDefaultValue=false, a null value is left out of the serialized output rather
        /// than written as null.
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public string Id { get; set; }

        [DataMember(Name="description", EmitDefaultValue=false)]
        public string Description { get; set; }

        [DataMember(Name="help_uri", EmitDefaultValue=false)]
        public string HelpUri { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class AdditionalMessage {\n");
            sb.Append("  Id: ").Append(Id).Append("\n");
            sb.Append("  Description: ").Append(Description).Append("\n");
            sb.Append("  HelpUri: ").Append(HelpUri).Append("\n");
            sb.Append("  Severity: ").Append(Severity).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override bool Equals(object input)
        {
            return this.Equals(input as AdditionalMessage);
        }

        public bool Equals(AdditionalMessage input)
        {
            if (input == null)
                return false;

            // Each property matches when both sides are null or both hold equal values; string
            // comparison here is ordinal and case-sensitive.
            return
                (
                    this.Id == input.Id ||
                    (this.Id != null && this.Id.Equals(input.Id))
                ) &&
                (
                    this.Description == input.Description ||
                    (this.Description != null && this.Description.Equals(input.Description))
                ) &&
                (
                    this.HelpUri == input.HelpUri ||
                    (this.HelpUri != null && this.HelpUri.Equals(input.HelpUri))
                ) &&
                (
                    this.Severity == input.Severity ||
                    (this.Severity.Equals(input.Severity))
                );
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // Starts from 41 and folds in each non-null property with multiplier 59; for
                // example, with only Severity Warning set the result is 41*59+2 = 2421.
                int hashCode = 41;
                if (this.Id != null)
                    hashCode = hashCode * 59 + this.Id.GetHashCode();
                if (this.Description != null)
                    hashCode = hashCode * 59 + this.Description.GetHashCode();
                if (this.HelpUri != null)
                    hashCode = hashCode * 59 + this.HelpUri.GetHashCode();
                hashCode = hashCode * 59 + this.Severity.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Declares no validation rules, so validators always receive an empty result.
        /// </summary>
        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            yield break;
        }
    }
}
