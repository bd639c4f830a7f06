using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
    /// <summary>
    /// An attachment that is included in the communication with the recipient(s).
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Each property carries both Newtonsoft and System.Text.Json attributes, so either
        /// serializer writes the same wire names.
        /// </summary>
        [JsonPropertyName("documentName")]
        [Newtonsoft.Json.JsonProperty("documentName")]
        public string FileName { get; set; }

        /// <summary>
        /// Both serializers write a byte[] as a base64 string and read it back the same way, which
        /// matches the Base64 wire name.
        /// </summary>
        [JsonPropertyName("documentContentBase64")]
        [Newtonsoft.Json.JsonProperty("documentContentBase64")]
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// Defines how a document is to be visual sealed.
    /// </summary>
    public class ESealAfterFinishVisualSignature
    {
        [JsonPropertyName("visualSignatureContentBase64")]
        [Newtonsoft.Json.JsonProperty("visualSignatureContentBase64")]
        public byte[] VisualSignature { get; set; }

        [JsonPropertyName("position")]
        [Newtonsoft.Json.JsonProperty("position")]
        public Position Position { get; set; }

        [JsonPropertyName("includeMetaInfo")]
        [Newtonsoft.Json.JsonProperty("includeMetaInfo")]
        public bool IncludeMetaInfo { get; set; }
    }

    /// <summary>
    /// This is one workflow entry in a DocumentFolder's intents list, described with the same wire
    /// names as WorkflowCreateIntent.
    /// </summary>
    public class Workflow
    {
        [JsonPropertyName("originator")]
        [Newtonsoft.Json.JsonProperty("originator")]
        public Originator Originator { get; set; }

        [JsonPropertyName("workflowComment")]
        [Newtonsoft.Json.JsonProperty("workflowComment")]
        public string WorkflowComment { get; set; }

        [JsonPropertyName("notifyAll")]
        [Newtonsoft.Json.JsonProperty("notifyAll")]
        public bool NotifyAll { get; set; }

        [JsonPropertyName("isDelegable")]
        [Newtonsoft.Json.JsonProperty("isDelegable")]
        public bool IsDelegable { get; set; }

        [JsonPropertyName("sendSignedDocumentToAllParticipants")]
        [Newtonsoft.Json.JsonProperty("sendSignedDocumentToAllParticipants")]
        public bool SendSignedDocumentToAllParticipants { get; set; }

        /// <summary>
        /// This enum is not nullable, so it is always written. When never set, it goes out as the
        /// enum's default value.
        /// </summary>
        [JsonPropertyName("eSealAfterFinishSetting")]
        [Newtonsoft.Json.JsonProperty("eSealAfterFinishSetting")]
        public ESealType ESealAfterFinishSetting { get; set; }

        [JsonPropertyName("eSealAfterFinishVisualSignature")]
        [Newtonsoft.Json.JsonProperty("eSealAfterFinishVisualSignature")]
        public ESealAfterFinishVisualSignature ESealAfterFinishVisualSignature { get; set; }


        /// <summary>
        /// This is nullable, so an unset rule serializes as null unless the serializer is told to
        /// skip nulls.
        /// </summary>
        [JsonPropertyName("metadataSignatureRule")]
        [Newtonsoft.Json.JsonProperty("metadataSignatureRule")]
        public MetadataSignatureRuleType? MetadataSignatureRule { get; set; }

        [JsonPropertyName("tags")]
        [Newtonsoft.Json.JsonProperty("tags")]
        public List<WorkflowTag> tags { get; set; }

        /// <summary>
        /// The value is stored already converted to UTC, so a deserialized value also passes
        /// through the setter.
        /// </summary>
        [JsonPropertyName("utcExpirationDate")]
        [Newtonsoft.Json.JsonProperty("utcExpirationDate")]
        public DateTime? UtcExpirationDate
        {
            get
            {
                return utcExpirationDate;
            }
            set
            {
                // ToUniversalTime treats a Local or Unspecified kind as local time, while a value
                // already marked Utc is kept. For example, at UTC+1, 10:00 Unspecified is stored
                // as 09:00 Utc.
                utcExpirationDate = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null;
            }
        }

        private DateTime? utcExpirationDate;

        [JsonPropertyName("customerIdentifier")]
        [Newtonsoft.Json.JsonProperty("customerIdentifier")]
        public string CustomerIdentifier { get; set; }

        /// <summary>
        /// The lists start empty so callers can Add directly. They serialize as [] rather than null
        /// unless replaced with null.
        /// </summary>
        [JsonPropertyName("recipientGroups")]
        [Newtonsoft.Json.JsonProperty("recipientGroups")]
        public List<RecipientGroup> RecipientGroups { get; set; } = new List<RecipientGroup>();

        [JsonPropertyName("workflowDocuments")]
        [Newtonsoft.Json.JsonProperty("workflowDocuments")]
        public List<WorkflowDocument> WorkflowDocuments { get; set; } = new List<WorkflowDocument>();

        [JsonPropertyName("attachments")]
        [Newtonsoft.Json.JsonProperty("attachments")]
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
    }

    public class OnCreatedSettings
    {
        [JsonPropertyName("url")]
        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }
    }

    public class Originator
    {
        [JsonPropertyName("email")]
        [Newtonsoft.Json.JsonProperty("email")]
        public string EMail { get; set; }

        [JsonPropertyName("originatorSettings")]
        [Newtonsoft.Json.JsonProperty("originatorSettings")]
        public OriginatorSettings OriginatorSettings { get; set; }

        [JsonPropertyName("visualSignature")]
        [Newtonsoft.Json.JsonProperty("visualSignature")]
        public VisualSignature VisualSignature { get; set; }

        [JsonPropertyName("paraph")]
        [Newtonsoft.Json.JsonProperty("paraph")]
        public Paraph Paraph { get; set; }
    }

    public class OriginatorSettings
    {
        /// <summary>
        /// These are the originator's own settings, which use separate enum types from a
        /// recipient's SignatureSettings.
        /// </summary>
        [JsonPropertyName("infrastructure")]
        [Newtonsoft.Json.JsonProperty("infrastructure")]
        public InfrastructureType Infrastructure { get; set; }

        [JsonPropertyName("signatureType")]
        [Newtonsoft.Json.JsonProperty("signatureType")]
        public OriginatorSignatureType SignatureType { get; set; }

        [JsonPropertyName("authentication")]
        [Newtonsoft.Json.JsonProperty("authentication")]
        public OriginatorAuthenticationType Authentication { get; set; }
    }

    public class Paraph
    {
        /// <summary>
        /// The ints below are written as they are. No check keeps sizes positive or keeps the box
        /// on the page.
        /// </summary>
        [JsonPropertyName("width")]
        [Newtonsoft.Json.JsonProperty("width")]
        public int Width { get; set; }

        [JsonPropertyName("height")]
        [Newtonsoft.Json.JsonProperty("height")]
        public int Height { get; set; }

        [JsonPropertyName("left")]
        [Newtonsoft.Json.JsonProperty("left")]
        public int Left { get; set; }

        [JsonPropertyName("top")]
        [Newtonsoft.Json.JsonProperty("top")]
        public int Top { get; set; }

        [JsonPropertyName("paraphContentBase64")]
        [Newtonsoft.Json.JsonProperty("paraphContentBase64")]
        public byte[] Content { get; set; }
    }

    public class Position
    {
        [JsonPropertyName("width")]
        [Newtonsoft.Json.JsonProperty("width")]
        public int Width { get; set; }

        [JsonPropertyName("height")]
        [Newtonsoft.Json.JsonProperty("height")]
        public int Height { get; set; }

        [JsonPropertyName("left")]
        [Newtonsoft.Json.JsonProperty("left")]
        public int Left { get; set; }

        [JsonPropertyName("top")]
        [Newtonsoft.Json.JsonProperty("top")]
        public int Top { get; set; }

        /// <summary>
        /// The C# name Page maps to the wire name targetPage.
        /// </summary>
        [JsonPropertyName("targetPage")]
        [Newtonsoft.Json.JsonProperty("targetPage")]
        public int Page { get; set; }
    }

    /// <summary>
    /// Targets a distinct postion of the document in which an object is to be rendered
    /// </summary>
    public class SignaturePosition
    {
        /// <summary>
        /// The total width in pt of the signature box.
        /// </summary>
        [JsonPropertyName("width")]
        [Newtonsoft.Json.JsonProperty("width")]
        public int Width { get; set; }

        /// <summary>
        /// The total height in pt of the signature box.
        /// </summary>
        [JsonPropertyName("height")]
        [Newtonsoft.Json.JsonProperty("height")]
        public int Height { get; set; }

        /// <summary>
        /// The distance in pt from the left edge of the page to the left edge of the signature box.
        /// </summary>
        [JsonPropertyName("left")]
        [Newtonsoft.Json.JsonProperty("left")]
        public int Left { get; set; }

        /// <summary>
        /// The distance in pt from the bottom edge of the page to the bottom edge of the signature box.
        /// </summary>
        [JsonPropertyName("top")]
        [Newtonsoft.Json.JsonProperty("top")]
        public int Top { get; set; }

        /// <summary>
        /// The index of the page that should be targeted with the signature box.
        /// </summary>
        [JsonPropertyName("targetPage")]
        [Newtonsoft.Json.JsonProperty("targetPage")]
        public int Page { get; set; }
    }

    /// <summary>
    /// SID specific settings of a recipient
    /// </summary>
    public class Recipient
    {
        /// <summary>
        /// The mail address to send the mail to.
        /// </summary>
        [JsonPropertyName("email")]
        [Newtonsoft.Json.JsonProperty("email")]
        public string EMail { get; set; }

        /// <summary>
        /// The recipient's first name
        /// </summary>
        [JsonPropertyName("firstName")]
        [Newtonsoft.Json.JsonProperty("firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// The recipient's last name
        /// </summary>
        [JsonPropertyName("lastName")]
        [Newtonsoft.Json.JsonProperty("lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// The recipient's phone number for SMS transmission or authentication.
        /// </summary>
        [JsonPropertyName("cellphoneNumber")]
        [Newtonsoft.Json.JsonProperty("cellphoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The culture in which the communication should be sent. Overwrites customer's default culture.
        /// Available cultures: de, en, fr, pl
        /// </summary>
        [JsonPropertyName("originCulture")]
        [Newtonsoft.Json.JsonProperty("originCulture")]
        public string OriginCulture { get; set; }

        /// <summary>
        /// This message will be embedded into the communication to the recipient(s).
        /// </summary>
        [JsonPropertyName("privateMessage")]
        [Newtonsoft.Json.JsonProperty("privateMessage")]
        public string PrivateMessage { get; set; }

        /// <summary>
        /// Recipient specific signature settings.
        /// </summary>
        [JsonPropertyName("signatureSettings")]
        [Newtonsoft.Json.JsonProperty("signatureSettings")]
        public SignatureSettings SignatureSettings { get; set; }

        /// <summary>
        /// Targeted positions of the document in which a stamp is to be rendered.
        /// </summary>
        [JsonPropertyName("presetPositions")]
        [Newtonsoft.Json.JsonProperty("presetPositions")]
        public List<SignaturePosition> PresetPositions { get; set; } = new List<SignaturePosition>();
    }

    /// <summary>
    /// A container of Recipients.
    /// </summary>
    public class RecipientGroup
    {
        /// <summary>
        /// Defines how many signatures of recipients must be sealed for this group to be considered closed.
        /// </summary>
        [JsonPropertyName("minSignCount")]
        [Newtonsoft.Json.JsonProperty("minSignCount")]
        public int MinSignCount { get; set; }

        /// <summary>
        /// A group of one or more recipents that obtain the same communication (distinct by individual).
        /// </summary>
        [JsonPropertyName("recipients")]
        [Newtonsoft.Json.JsonProperty("recipients")]
        public List<Recipient> Recipients { get; set; } = new List<Recipient>();
    }

    /// <summary>
    /// All information needed to create folder and add files, recipients and visual signature to it
    /// </summary>
    public class DocumentFolder
    {
        /// <summary>
        /// The name of the folder to associate all workflows with.
        /// </summary>
        [JsonPropertyName("documentFolderName")]
        [Newtonsoft.Json.JsonProperty("documentFolderName")]
        public string Name { get; set; }

        /// <summary>
        /// Behaviour after folder is created
        /// </summary>
        [JsonPropertyName("onCreatedSettings")]
        [Newtonsoft.Json.JsonProperty("onCreatedSettings")]
        public OnCreatedSettings OnCreatedSettings { get; set; }

        /// <summary>
        /// Add as many workflow intents as required
        /// </summary>
        [JsonPropertyName("intents")]
        [Newtonsoft.Json.JsonProperty("intents")]
        public List<Workflow> Workflows { get; set; } = new List<Workflow>();
    }

    /// <summary>
    /// The C# enum names differ from OriginatorSettings, but the wire names are the same, so both
    /// describe the same three settings for a recipient.
    /// </summary>
    public class SignatureSettings
    {
        [JsonPropertyName("infrastructure")]
        [Newtonsoft.Json.JsonProperty("infrastructure")]
        public InfrastructureType Infrastructure { get; set; }

        [JsonPropertyName("signatureType")]
        [Newtonsoft.Json.JsonProperty("signatureType")]
        public SignatureType SignatureType { get; set; }

        [JsonPropertyName("authentication")]
        [Newtonsoft.Json.JsonProperty("authentication")]
        public AuthenticationType Authentication { get; set; }

        /// <summary>
        /// Tells if the callee is forced to log in with its user account in order to personalize
        /// the supplied fields like email address and phone numbers.
        /// </summary>
        [JsonPropertyName("loginRequired")]
        [Newtonsoft.Json.JsonProperty("loginRequired")]
        public bool LoginRequired { get; set; }

        /// <summary>
        /// If the document is in PDF/A-title 2b format and contains acroFormFields, the fields will be filled automatically if "FillPdfForm" is set to true.
        /// </summary>
        [JsonPropertyName("fillPdfForm")]
        [Newtonsoft.Json.JsonProperty("fillPdfForm")]
        public bool FillPdfForm { get; set; }
    }

    /// <summary>
    /// The lower-case property name stays as it is. The wire name comes from the attributes, not
    /// from the C# name.
    /// </summary>
    public class WorkflowTag
    {
        [JsonPropertyName("name")]
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [JsonPropertyName("type")]
        [Newtonsoft.Json.JsonProperty("type")]
        public WorkflowTagType type { get; set; }
    }

    /// <summary>
    /// A VisualSignature carries one image and a list of positions. The list starts empty, so an
    /// image without positions is sent with "positions": [].
    /// </summary>
    public class VisualSignature
    {
        [JsonPropertyName("visualSignatureContentBase64")]
        [Newtonsoft.Json.JsonProperty("visualSignatureContentBase64")]
        public byte[] Content { get; set; }

        [JsonPropertyName("includeMetaInfo")]
        [Newtonsoft.Json.JsonProperty("includeMetaInfo")]
        public bool IncludeMetaInfo { get; set; }

        [JsonPropertyName("positions")]
        [Newtonsoft.Json.JsonProperty("positions")]
        public List<Position> Positions { get; set; } = new List<Position>();
    }

    public class WorkflowDocument
    {
        /// <summary>
        /// The name of the document (a file extension will be added automatically).
        /// </summary>
        [JsonPropertyName("documentName")]
        [Newtonsoft.Json.JsonProperty("documentName")]
        public string FileName { get; set; }

        /// <summary>
        /// This is written as base64 by both serializers, like the attachment content.
        /// </summary>
        [JsonPropertyName("documentContentBase64")]
        [Newtonsoft.Json.JsonProperty("documentContentBase64")]
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// This numeric Id is an int, while each WorkflowInfo carries a string Id. DocumentFolderId is
    /// nullable because a response may have no folder.
    /// </summary>
    public class WorkflowInfoResponse
    {
        [JsonPropertyName("id")]
        [Newtonsoft.Json.JsonProperty("id")]
        public int Id { get; set; }

        [JsonPropertyName("documentFolderId")]
        [Newtonsoft.Json.JsonProperty("documentFolderId")]
        public int? DocumentFolderId { get; set; }

        [JsonPropertyName("workflowInfos")]
        [Newtonsoft.Json.JsonProperty("workflowInfos")]
        public List<WorkflowInfo> WorkflowInfos { get; set; } = new List<WorkflowInfo>();
    }

    public class WorkflowInfo
    {
        [JsonPropertyName("id")]
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Status is kept as the raw string from the response, so an unknown status value does not
        /// fail deserialization.
        /// </summary>
        [JsonPropertyName("status")]
        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [JsonPropertyName("customerIdentifier")]
        [Newtonsoft.Json.JsonProperty("customerIdentifier")]
        public string CustomerIdentifier { get; set; }
    }

    public class DocumentFolderIntentResponse
    {
        /// <summary>
        /// The JWT token
        /// </summary>
        [JsonPropertyName("token")]
        [Newtonsoft.Json.JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// The expiration time is read as whatever DateTime the serializer parses. Unlike
        /// Workflow.UtcExpirationDate, no UTC conversion is applied here.
        /// </summary>
        [JsonPropertyName("tokenExpirationDate")]
        [Newtonsoft.Json.JsonProperty("tokenExpirationDate")]
        public DateTime? ExpirationDate { get; set; }
    }
}
