/*
 * Data contract for version and client-number settings read from the API, with value equality, a
 * text dump, JSON output and range checks. Equals and GetHashCode both cover the same eleven
 * properties. Two instances that are equal by Equals therefore get the same hash and can serve as
 * dictionary keys while they stay unchanged. Validate is an explicit IValidatableObject member,
 * reachable only through the interface, for example by a Validator. It yields one result per
 * broken rule instead of stopping at the first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    /// <summary>
    /// With DataContract, Newtonsoft serializes only the members marked DataMember and uses their
    /// Name values as JSON keys.
    /// </summary>
    [DataContract]
    public class Version : IEquatable<Version>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Version" /> class.
        /// </summary>
        /// <param name="adressCountry">adressCountry.</param>
        /// <param name="clientNumberMaximumNumberOfDigits">clientNumberMaximumNumberOfDigits.</param>
        /// <param name="clientNumberStart">clientNumberStart.</param>
        /// <param name="dbBuild">dbBuild.</param>
        /// <param name="dbVersion">dbVersion.</param>
        /// <param name="dbVersionDate">dbVersionDate.</param>
        /// <param name="id">id.</param>
        /// <param name="resourceRevision">resourceRevision.</param>
        /// <param name="resourceVersion">resourceVersion.</param>
        /// <param name="version">version.</param>
        /// <param name="versionName">versionName.</param>
        public Version(string adressCountry = default(string), int? clientNumberMaximumNumberOfDigits = default(int?), long? clientNumberStart = default(long?), string dbBuild = default(string), string dbVersion = default(string), string dbVersionDate = default(string), int? id = default(int?), string resourceRevision = default(string), string resourceVersion = default(string), string version = default(string), string versionName = default(string))
        {
            // Every parameter defaults to null, so new Version() gives an instance with all
            // properties unset; the constructor does not validate, and range checks run only
            // through Validate.
            this.AdressCountry = adressCountry;
            this.ClientNumberMaximumNumberOfDigits = clientNumberMaximumNumberOfDigits;
            this.ClientNumberStart = clientNumberStart;
            this.DbBuild = dbBuild;
            this.DbVersion = dbVersion;
            this.DbVersionDate = dbVersionDate;
            this.Id = id;
            this.ResourceRevision = resourceRevision;
            this.ResourceVersion = resourceVersion;
            // The version argument goes to _Version, because C# forbids a member named like its
            // enclosing class Version.
            this._Version = version;
            this.VersionName = versionName;
        }
        
        /// <summary>
        /// Gets or Sets AdressCountry
        /// </summary>
        [DataMember(Name="adress_country", EmitDefaultValue=false)]
        public string AdressCountry { get; set; }

        /// <summary>
        /// Gets or Sets ClientNumberMaximumNumberOfDigits
        /// </summary>
        [DataMember(Name="client_number_maximum_number_of_digits", EmitDefaultValue=false)]
        public int? ClientNumberMaximumNumberOfDigits { get; set; }

        /// <summary>
        /// Gets or Sets ClientNumberStart
        /// </summary>
        [DataMember(Name="client_number_start", EmitDefaultValue=false)]
        public long? ClientNumberStart { get; set; }

        /// <summary>
        /// Gets or Sets DbBuild
        /// </summary>
        [DataMember(Name="db_build", EmitDefaultValue=false)]
        public string DbBuild { get; set; }

        /// <summary>
        /// Gets or Sets DbVersion
        /// </summary>
        [DataMember(Name="db_version", EmitDefaultValue=false)]
        public string DbVersion { get; set; }

        /// <summary>
        /// Gets or Sets DbVersionDate
        /// </summary>
        [DataMember(Name="db_version_date", EmitDefaultValue=false)]
        public string DbVersionDate { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or Sets ResourceRevision
        /// </summary>
        [DataMember(Name="resource_revision", EmitDefaultValue=false)]
        public string ResourceRevision { get; set; }

        /// <summary>
        /// Gets or Sets ResourceVersion
        /// </summary>
        [DataMember(Name="resource_version", EmitDefaultValue=false)]
        public string ResourceVersion { get; set; }

        /// <summary>
        /// Gets or Sets _Version
        /// </summary>
        [DataMember(Name="version", EmitDefaultValue=false)]
        public string _Version { get; set; }

        /// <summary>
        /// Gets or Sets VersionName
        /// </summary>
        [DataMember(Name="version_name", EmitDefaultValue=false)]
        public string VersionName { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // StringBuilder.Append writes nothing for null, so an unset Id prints as "  Id: " with
            // no value; every line ends in "\n" only.
            var sb = new StringBuilder();
            sb.Append("class Version {\n");
            sb.Append("  AdressCountry: ").Append(AdressCountry).Append("\n");
            sb.Append("  ClientNumberMaximumNumberOfDigits: ").Append(ClientNumberMaximumNumberOfDigits).Append("\n");
            sb.Append("  ClientNumberStart: ").Append(ClientNumberStart).Append("\n");
            sb.Append("  DbBuild: ").Append(DbBuild).Append("\n");
            sb.Append("  DbVersion: ").Append(DbVersion).Append("\n");
            sb.Append("  DbVersionDate: ").Append(DbVersionDate).Append("\n");
            sb.Append("  Id: ").Append(Id).Append("\n");
            sb.Append("  ResourceRevision: ").Append(ResourceRevision).Append("\n");
            sb.Append("  ResourceVersion: ").Append(ResourceVersion).Append("\n");
            sb.Append("  _Version: ").Append(_Version).Append("\n");
            sb.Append("  VersionName: ").Append(VersionName).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Indented Newtonsoft output; because each DataMember sets EmitDefaultValue false,
            // unset properties do not appear in the JSON.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // A non-Version argument becomes null through the as cast, and the typed overload then
            // returns false.
            return this.Equals(input as Version);
        }

        /// <summary>
        /// Returns true if Version instances are equal
        /// </summary>
        /// <param name="input">Instance of Version to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(Version input)
        {
            // Null input is unequal even if every property of this instance is null.
            if (input == null)
                return false;

            // Each clause counts two nulls as equal through ==, then falls back to Equals when
            // this side is set. Strings compare by value and case-sensitively. E.g. Id 3 against
            // null fails ==, passes the non-null test, and 3.Equals(null) is false, so the
            // instances differ. Every clause must hold, so one differing property makes the result
            // false.
            return 
                (
                    this.AdressCountry == input.AdressCountry ||
                    (this.AdressCountry != null &&
                    this.AdressCountry.Equals(input.AdressCountry))
                ) && 
                (
                    this.ClientNumberMaximumNumberOfDigits == input.ClientNumberMaximumNumberOfDigits ||
                    (this.ClientNumberMaximumNumberOfDigits != null &&
                    this.ClientNumberMaximumNumberOfDigits.Equals(input.ClientNumberMaximumNumberOfDigits))
                ) && 
                (
                    this.ClientNumberStart == input.ClientNumberStart ||
                    (this.ClientNumberStart != null &&
                    this.ClientNumberStart.Equals(input.ClientNumberStart))
                ) && 
                (
                    this.DbBuild == input.DbBuild ||
                    (this.DbBuild != null &&
                    this.DbBuild.Equals(input.DbBuild))
                ) && 
                (
                    this.DbVersion == input.DbVersion ||
                    (this.DbVersion != null &&
                    this.DbVersion.Equals(input.DbVersion))
                ) && 
                (
                    this.DbVersionDate == input.DbVersionDate ||
                    (this.DbVersionDate != null &&
                    this.DbVersionDate.Equals(input.DbVersionDate))
                ) && 
                (
                    this.Id == input.Id ||
                    (this.Id != null &&
                    this.Id.Equals(input.Id))
                ) && 
                (
                    this.ResourceRevision == input.ResourceRevision ||
                    (this.ResourceRevision != null &&
                    this.ResourceRevision.Equals(input.ResourceRevision))
                ) && 
                (
                    this.ResourceVersion == input.ResourceVersion ||
                    (this.ResourceVersion != null &&
                    this.ResourceVersion.Equals(input.ResourceVersion))
                ) && 
                (
                    this._Version == input._Version ||
                    (this._Version != null &&
                    this._Version.Equals(input._Version))
                ) && 
                (
                    this.VersionName == input.VersionName ||
                    (this.VersionName != null &&
                    this.VersionName.Equals(input.VersionName))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-add wrap on overflow instead of throwing, even when the
            // build enables overflow checks.
            unchecked // Overflow is fine, just wrap
            {
                // Starts at 41 and folds in each set property as hash * 59 + part, skipping nulls
                // rather than adding zero; e.g. with only Id = 1 set the result is 41 * 59 + 1 =
                // 2420. String hash codes are not guaranteed stable across processes, so the value
                // should not be stored.
                int hashCode = 41;
                if (this.AdressCountry != null)
                    hashCode = hashCode * 59 + this.AdressCountry.GetHashCode();
                if (this.ClientNumberMaximumNumberOfDigits != null)
                    hashCode = hashCode * 59 + this.ClientNumberMaximumNumberOfDigits.GetHashCode();
                if (this.ClientNumberStart != null)
                    hashCode = hashCode * 59 + this.ClientNumberStart.GetHashCode();
                if (this.DbBuild != null)
                    hashCode = hashCode * 59 + this.DbBuild.GetHashCode();
                if (this.DbVersion != null)
                    hashCode = hashCode * 59 + this.DbVersion.GetHashCode();
                if (this.DbVersionDate != null)
                    hashCode = hashCode * 59 + this.DbVersionDate.GetHashCode();
                if (this.Id != null)
                    hashCode = hashCode * 59 + this.Id.GetHashCode();
                if (this.ResourceRevision != null)
                    hashCode = hashCode * 59 + this.ResourceRevision.GetHashCode();
                if (this.ResourceVersion != null)
                    hashCode = hashCode * 59 + this.ResourceVersion.GetHashCode();
                if (this._Version != null)
                    hashCode = hashCode * 59 + this._Version.GetHashCode();
                if (this.VersionName != null)
                    hashCode = hashCode * 59 + this.VersionName.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // AdressCountry (string) maxLength;
            if (this.AdressCountry != null && this.AdressCountry.Length > 2)
            {
                // Together with the minimum check below, a set AdressCountry must have exactly two
                // characters; "DEU" yields this result, "D" the next one, "DE" neither, and null
                // neither.
                yield return new ValidationResult("Invalid value for AdressCountry, length must be less than 2.", new [] { "AdressCountry" });
            }

            if (this.AdressCountry != null && this.AdressCountry.Length < 2)
            {
                yield return new ValidationResult("Invalid value for AdressCountry, length must be greater than 2.", new [] { "AdressCountry" });
            }

            // ClientNumberMaximumNumberOfDigits (int?) maximum
            if(this.ClientNumberMaximumNumberOfDigits > (int?)9)
            {
                // Comparisons against a null int? are false, so an unset
                // ClientNumberMaximumNumberOfDigits passes both checks; a set value must lie in 5
                // to 9, e.g. 10 fails here and 4 fails below.
                yield return new ValidationResult("Invalid value for ClientNumberMaximumNumberOfDigits, must be a value less than or equal to 9.", new [] { "ClientNumberMaximumNumberOfDigits" });
            }

            // ClientNumberMaximumNumberOfDigits (int?) minimum
            if(this.ClientNumberMaximumNumberOfDigits < (int?)5)
            {
                yield return new ValidationResult("Invalid value for ClientNumberMaximumNumberOfDigits, must be a value greater than or equal to 5.", new [] { "ClientNumberMaximumNumberOfDigits" });
            }

            // ClientNumberStart (long?) maximum
            if(this.ClientNumberStart > (long?)999999999)
            {
                // A set ClientNumberStart must lie in 1 to 999999999, the largest nine-digit
                // number; its digit count is not compared with ClientNumberMaximumNumberOfDigits,
                // and null passes both bounds.
                yield return new ValidationResult("Invalid value for ClientNumberStart, must be a value less than or equal to 999999999.", new [] { "ClientNumberStart" });
            }

            // ClientNumberStart (long?) minimum
            if(this.ClientNumberStart < (long?)1)
            {
                // Zero and negative starts land here, e.g. 0 yields this result.
                yield return new ValidationResult("Invalid value for ClientNumberStart, must be a value greater than or equal to 1.", new [] { "ClientNumberStart" });
            }

            // DbBuild (string) maxLength
            if (this.DbBuild != null && this.DbBuild.Length > 10)
            {
                // Length limits apply only to set strings: a 10-character DbBuild passes and 11
                // characters fail. DbVersion and DbVersionDate have no length rule.
                yield return new ValidationResult("Invalid value for DbBuild, length must be less than 10.", new [] { "DbBuild" });
            }

            // ResourceRevision (string) maxLength
            if (this.ResourceRevision != null && this.ResourceRevision.Length > 10)
            {
                // Same 10-character limit as DbBuild, checked independently, so several fields can
                // each add a result.
                yield return new ValidationResult("Invalid value for ResourceRevision, length must be less than 10.", new [] { "ResourceRevision" });
            }

            // ResourceVersion (string) maxLength
            if (this.ResourceVersion != null && this.ResourceVersion.Length > 10)
            {
                // Same 10-character limit for ResourceVersion.
                yield return new ValidationResult("Invalid value for ResourceVersion, length must be less than 10.", new [] { "ResourceVersion" });
            }

            // _Version (string) maxLength
            if (this._Version != null && this._Version.Length > 10)
            {
                // The member name reported is the C# property _Version, not the JSON key
                // "version".
                yield return new ValidationResult("Invalid value for _Version, length must be less than 10.", new [] { "_Version" });
            }            
            // VersionName (string) maxLength
            if (this.VersionName != null && this.VersionName.Length > 50)
            {
                // VersionName allows up to 50 characters, a wider limit than the other limited
                // strings.
                yield return new ValidationResult("Invalid value for VersionName, length must be less than 50.", new [] { "VersionName" });
            }
            // Only ends the iterator; an instance that breaks no rule yields an empty sequence.
            yield break;
        }
       
    }
}
