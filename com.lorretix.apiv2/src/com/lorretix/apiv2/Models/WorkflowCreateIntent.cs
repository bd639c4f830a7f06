/*
 * Holds the request body for creating a signature workflow, serialized by Newtonsoft.Json through
 * its DataContract and DataMember attributes, so only members carrying DataMember reach the JSON,
 * under the names those attributes give. Callers fill it either through the public constructor or
 * by setting properties; Newtonsoft uses the protected parameterless constructor when
 * deserializing. WorkflowIntent holds one instance as CreateIntent and calls into its Equals and
 * GetHashCode from its own. ToString and ToJson give text forms for logging and transport, and
 * Validate adds no checks of its own.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ESealVisualSignature = com.lorretix.apiv2.Models.DocumentFolder.ESealAfterFinishVisualSignature;

namespace com.lorretix.apiv2.Models
{
    /// <summary>
    /// WorkflowCreateIntent
    /// </summary>
    [DataContract]
    public class WorkflowCreateIntent : IEquatable<WorkflowCreateIntent>, IValidatableObject
    {
        /// <summary>
        /// Defines ESealAfterFinishSetting
        /// </summary>
        [DataMember(Name = "eSealAfterFinishSetting", EmitDefaultValue = false)]
        public ESealType? ESealAfterFinishSetting { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowCreateIntent" /> class.
        /// </summary>
        [JsonConstructorAttribute]
        protected WorkflowCreateIntent() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowCreateIntent" /> class.
        /// </summary>
        /// <param name="originator">originator.</param>
        /// <param name="recipientGroups">recipientGroups.</param>
        /// <param name="workflowDocuments">workflowDocuments.</param>
        /// <param name="attachments">attachments.</param>
        /// <param name="workflowComment">workflowComment.</param>
        /// <param name="notifyAll">notifyAll.</param>
        /// <param name="isDelegable">isDelegable.</param>
        /// <param name="sendSignedDocumentToAllParticipants">sendSignedDocumentToAllParticipants.</param>
        /// <param name="eSealAfterFinishSetting">eSealAfterFinishSetting.</param>
        /// <param name="eSealAfterFinishVisualSignature">eSealAfterFinishVisualSignature.</param>
        /// <param name="metadataSignatureRule">metadataSignatureRule.</param>
        public WorkflowCreateIntent(Originator originator = default(Originator), List<RecipientGroup> recipientGroups = default(List<RecipientGroup>), List<Document> workflowDocuments = default(List<Document>), List<Document> attachments = default(List<Document>), string workflowComment = default(string), bool notifyAll = default(bool), bool isDelegable = default(bool), bool sendSignedDocumentToAllParticipants = default(bool), ESealType? eSealAfterFinishSetting = default(ESealType?), ESealVisualSignature eSealAfterFinishVisualSignature = default(ESealVisualSignature), DocumentFolder.MetadataSignatureRuleType? metadataSignatureRule = default(DocumentFolder.MetadataSignatureRuleType?))
        {
            // Each argument is stored as given, with no copying, so the lists stay shared with the
            // caller and later changes to them show up here. Omitted list, string and object
            // arguments leave their properties null rather than empty.
            Originator = originator;
            RecipientGroups = recipientGroups;
            WorkflowDocuments = workflowDocuments;
            Attachments = attachments;
            WorkflowComment = workflowComment;
            this.RecipientGroups = recipientGroups;
            this.Attachments = attachments;
            this.WorkflowComment = workflowComment;
            // Omitted booleans default to false. Under ToJson's serializer settings they are still
            // written, because these DataMembers keep the default EmitDefaultValue of true.
            this.NotifyAll = notifyAll;
            this.IsDelegable = isDelegable;
            this.SendSignedDocumentToAllParticipants = sendSignedDocumentToAllParticipants;
            // When this is left null, the EmitDefaultValue = false on the property drops
            // eSealAfterFinishSetting from the JSON instead of writing null, and the same applies
            // to the visual signature on the next line.
            this.ESealAfterFinishSetting = eSealAfterFinishSetting;
            this.ESealAfterFinishVisualSignature = eSealAfterFinishVisualSignature;
            this.MetadataSignatureRule = metadataSignatureRule;
        }

        /// <summary>
        /// Gets or Sets Originator
        /// </summary>
        [DataMember(Name = "originator", EmitDefaultValue = true)]
        public Originator Originator { get; set; }

        /// <summary>
        /// Gets or Sets RecipientGroups
        /// </summary>
        [DataMember(Name = "recipientGroups", EmitDefaultValue = true)]
        public List<RecipientGroup> RecipientGroups { get; set; }

        /// <summary>
        /// Gets or Sets WorkflowDocuments
        /// </summary>
        [DataMember(Name = "workflowDocuments", EmitDefaultValue = true)]
        public List<Document> WorkflowDocuments { get; set; }

        /// <summary>
        /// Gets or Sets Attachments
        /// </summary>
        [DataMember(Name = "attachments", EmitDefaultValue = true)]
        public List<Document> Attachments { get; set; }


        /// <summary>
        /// Gets or Sets WorkflowComment
        /// </summary>
        [DataMember(Name = "workflowComment", EmitDefaultValue = true)]
        public string WorkflowComment { get; set; }

        /// <summary>
        /// Gets or Sets NotifyAll
        /// </summary>
        [DataMember(Name = "notifyAll")]
        public bool NotifyAll { get; set; }

        /// <summary>
        /// The constructor does not set this, so it stays null unless assigned. Because
        /// EmitDefaultValue keeps its default here, ToJson writes "tags": null in that case.
        /// </summary>
        [DataMember(Name ="tags")]
        public List<DocumentFolder.WorkflowTag> tags { get; set; }

        /// <summary>
        /// Gets or Sets IsDelegable
        /// </summary>
        [DataMember(Name = "isDelegable")]
        public bool IsDelegable { get; set; }

        /// <summary>
        /// Gets or Sets SendSignedDocumentToAllParticipants
        /// </summary>
        [DataMember(Name = "sendSignedDocumentToAllParticipants")]
        public bool SendSignedDocumentToAllParticipants { get; set; }


        /// <summary>
        /// Gets or Sets ESealAfterFinishVisualSignature
        /// </summary>
        [DataMember(Name = "eSealAfterFinishVisualSignature", EmitDefaultValue = false)]
        public ESealVisualSignature ESealAfterFinishVisualSignature { get; set; }

        /// <summary>
        /// Gets or Sets MetadataSignatureRule
        /// </summary>
        [DataMember(Name = "metadataSignatureRule", EmitDefaultValue = true)]
        [JsonConverter(typeof(StringEnumConverter))]
        public DocumentFolder.MetadataSignatureRuleType? MetadataSignatureRule { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Each member is appended through its own ToString. A null member appends nothing, so
            // a missing originator prints as "  Originator: " followed by a newline, and lists
            // print their type name rather than their elements.
            var sb = new StringBuilder();
            sb.Append("class WorkflowCreateIntent {\n");
            sb.Append("  Originator: ").Append(Originator).Append("\n");
            sb.Append("  RecipientGroups: ").Append(RecipientGroups).Append("\n");
            sb.Append("  WorkflowDocuments: ").Append(WorkflowDocuments).Append("\n");
            sb.Append("  Attachments: ").Append(Attachments).Append("\n");
            sb.Append("  WorkflowComment: ").Append(WorkflowComment).Append("\n");
            // Booleans render through bool.ToString as True or False.
            sb.Append("  NotifyAll: ").Append(NotifyAll).Append("\n");
            sb.Append("  IsDelegable: ").Append(IsDelegable).Append("\n");
            sb.Append("  SendSignedDocumentToAllParticipants: ").Append(SendSignedDocumentToAllParticipants).Append("\n");
            sb.Append("  ESealAfterFinishSetting: ").Append(ESealAfterFinishSetting).Append("\n");
            sb.Append("  ESealAfterFinishVisualSignature: ").Append(ESealAfterFinishVisualSignature).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Uses default serializer settings, so null members whose DataMember keeps
            // EmitDefaultValue true are written as JSON null. WorkflowIntent.ToJson passes
            // NullValueHandling.Ignore instead, which affects this object when it is nested there.
            // MetadataSignatureRule is written as its enum name because of StringEnumConverter.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The as cast yields null for a null argument or for any other type, so the typed
            // overload then returns false.
            return this.Equals(input as WorkflowCreateIntent);
        }

        /// <summary>
        /// Returns true if WorkflowCreateIntent instances are equal
        /// </summary>
        /// <param name="input">Instance of WorkflowCreateIntent to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(WorkflowCreateIntent input)
        {
            // An instance never equals null, even when all of its own members are null or false.
            if (input == null)
                return false;

            // Reference members match when both sides point to the same object or are both null,
            // or when this side is non-null and its Equals agrees. Lists are compared element by
            // element in order with SequenceEqual, so [a, b] does not equal [b, a], and a null
            // list does not equal an empty one. The nullable members are compared with lifted
            // equality, so two nulls match and a null never matches a value.
            return
                (
                    this.Originator == input.Originator ||
                    (this.Originator != null &&
                    this.Originator.Equals(input.Originator))
                ) &&
                (
                    this.RecipientGroups == input.RecipientGroups ||
                    (this.RecipientGroups != null &&
                    input.RecipientGroups != null &&
                    this.RecipientGroups.SequenceEqual(input.RecipientGroups))
                ) &&
                (
                    this.WorkflowDocuments == input.WorkflowDocuments ||
                    (this.WorkflowDocuments != null &&
                    input.WorkflowDocuments != null &&
                    this.WorkflowDocuments.SequenceEqual(input.WorkflowDocuments))
                ) &&
                (
                    this.Attachments == input.Attachments ||
                    (this.Attachments != null &&
                    input.Attachments != null &&
                    this.Attachments.SequenceEqual(input.Attachments))
                ) &&
                (
                    this.WorkflowComment == input.WorkflowComment ||
                    (this.WorkflowComment != null &&
                    this.WorkflowComment.Equals(input.WorkflowComment))
                ) &&
                (
                    this.NotifyAll == input.NotifyAll ||
                    (this.NotifyAll.Equals(input.NotifyAll))
                ) &&
                (
                    this.IsDelegable == input.IsDelegable ||
                    (this.IsDelegable.Equals(input.IsDelegable))
                ) &&
                (
                    this.SendSignedDocumentToAllParticipants == input.SendSignedDocumentToAllParticipants ||
                    (this.SendSignedDocumentToAllParticipants.Equals(input.SendSignedDocumentToAllParticipants))
                ) &&
                (
                    this.ESealAfterFinishSetting == input.ESealAfterFinishSetting ||
                    (this.ESealAfterFinishSetting.Equals(input.ESealAfterFinishSetting))
                ) &&
                (
                    this.ESealAfterFinishVisualSignature == input.ESealAfterFinishVisualSignature ||
                    (this.ESealAfterFinishVisualSignature != null &&
                    this.ESealAfterFinishVisualSignature.Equals(input.ESealAfterFinishVisualSignature))
                ) &&
                (
                    this.MetadataSignatureRule == input.MetadataSignatureRule
                ) &&
                (
                    this.tags == input.tags ||
                    (this.tags != null &&
                    input.tags != null &&
                    this.tags.SequenceEqual(input.tags))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Repeated multiplication by 59 exceeds int range after a few fields; unchecked makes
            // it wrap silently instead of throwing in a checked build.
            unchecked // Overflow is fine, just wrap
            {
                // Starting from 41, each included member multiplies the running value by 59 and
                // adds that member's hash. With every reference and nullable member null and all
                // three booleans false, only the booleans contribute, giving 41·59³ = 8,420,539.
                // Setting NotifyAll to true adds 1·59² = 3,481, giving 8,424,020.
                int hashCode = 41;
                // A null member is skipped entirely rather than mixed in as zero, so it does not
                // shift the multiplier chain.
                if (this.Originator != null)
                    hashCode = hashCode * 59 + this.Originator.GetHashCode();
                if (this.RecipientGroups != null)
                    hashCode = hashCode * 59 + this.RecipientGroups.GetHashCode();
                if (this.WorkflowDocuments != null)
                    hashCode = hashCode * 59 + this.WorkflowDocuments.GetHashCode();
                if (this.Attachments != null)
                    hashCode = hashCode * 59 + this.Attachments.GetHashCode();
                if (this.WorkflowComment != null)
                    hashCode = hashCode * 59 + this.WorkflowComment.GetHashCode();
                // The three booleans are mixed in unconditionally. false hashes to 0 and true to
                // 1, and each step still multiplies by 59, so their order matters.
                hashCode = hashCode * 59 + this.NotifyAll.GetHashCode();
                hashCode = hashCode * 59 + this.IsDelegable.GetHashCode();
                hashCode = hashCode * 59 + this.SendSignedDocumentToAllParticipants.GetHashCode();
                // For a nullable enum, the null check is false when it has no value, and
                // GetHashCode on a set value forwards to the underlying enum.
                if (this.ESealAfterFinishSetting != null)
                    hashCode = hashCode * 59 + this.ESealAfterFinishSetting.GetHashCode();
                if (this.ESealAfterFinishVisualSignature != null)
                    hashCode = hashCode * 59 + this.ESealAfterFinishVisualSignature.GetHashCode();
                if (this.MetadataSignatureRule != null)
                    hashCode = hashCode * 59 + this.MetadataSignatureRule.GetHashCode();
                if (this.tags != null)
                    hashCode = hashCode * 59 + this.tags.GetHashCode();
                // The result is only meaningful alongside Equals when used in hashed collections
                // such as Dictionary or HashSet, where equal objects must produce the same hash.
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
            // Yields no results, so DataAnnotations validation of this object always succeeds
            // whatever its members hold, and any required-field checks must happen elsewhere.
            yield break;
        }
    }
}
