using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Models
{
    /// <summary>
    /// The sender of a workflow intent; only its signature settings are sent.
    /// </summary>
    [DataContract]
    public class Originator
    {
        [DataMember(Name = "originatorSettings", EmitDefaultValue = false)]
        public OriginatorSignatureSettings OriginatorSettings { get; set; }
    }

    [DataContract]
    public class OriginatorSignatureSettings
    {
        [DataMember(Name = "infrastructure")]
        public InfrastructureType Infrastructure { get; set; }

        [DataMember(Name = "signatureType")]
        public OriginatorSignatureType SignatureType { get; set; }
    }

    /// <summary>
    /// Recipients that get the same request; MinSignCount of them must sign for the group to close.
    /// </summary>
    [DataContract]
    public class RecipientGroup
    {
        public RecipientGroup(List<Recipient> recipients, int minSignCount)
        {
            Recipients = recipients;
            MinSignCount = minSignCount;
        }

        [DataMember(Name = "recipients")]
        public List<Recipient> Recipients { get; set; }

        [DataMember(Name = "minSignCount")]
        public int MinSignCount { get; set; }
    }

    /// <summary>
    /// One recipient. API v2 has no field for a phone extension: that argument is accepted in the
    /// callers' form and not sent.
    /// </summary>
    [DataContract]
    public class Recipient
    {
        public Recipient(string email, string firstName, string lastName, string cellphoneNumber, string originCulture,
            string phoneExtension, RecipientSignatureSettings signatureSettings, string privateMessage)
        {
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            CellphoneNumber = cellphoneNumber;
            OriginCulture = originCulture;
            SignatureSettings = signatureSettings;
            PrivateMessage = privateMessage;
        }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        [DataMember(Name = "cellphoneNumber", EmitDefaultValue = false)]
        public string CellphoneNumber { get; set; }

        [DataMember(Name = "originCulture", EmitDefaultValue = false)]
        public string OriginCulture { get; set; }

        [DataMember(Name = "privateMessage", EmitDefaultValue = false)]
        public string PrivateMessage { get; set; }

        [DataMember(Name = "signatureSettings")]
        public RecipientSignatureSettings SignatureSettings { get; set; }

        /// <summary>
        /// Null unless positions were added; a null list is left out of the JSON.
        /// </summary>
        [DataMember(Name = "presetPositions", EmitDefaultValue = false)]
        public List<VisualSignaturePosition> PresetPositions { get; set; }
    }

    [DataContract]
    public class RecipientSignatureSettings
    {
        [DataMember(Name = "infrastructure")]
        public InfrastructureType Infrastructure { get; set; }

        [DataMember(Name = "signatureType")]
        public SignatureType SignatureType { get; set; }

        [DataMember(Name = "authentication")]
        public AuthenticationType Authentication { get; set; }

        [DataMember(Name = "loginRequired")]
        public bool LoginRequired { get; set; }

        [DataMember(Name = "fillPdfForm")]
        public bool FillPdfForm { get; set; }
    }

    /// <summary>
    /// A document of the intent, its content already base64-encoded.
    /// </summary>
    [DataContract]
    public class Document
    {
        [DataMember(Name = "documentName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "documentContentBase64")]
        public string Base64Content { get; set; }
    }

    /// <summary>
    /// A signature box in pt on a page (Top measured from the bottom edge, as in SignaturePosition).
    /// </summary>
    [DataContract]
    public class VisualSignaturePosition
    {
        [DataMember(Name = "width")]
        public int Width { get; set; }

        [DataMember(Name = "height")]
        public int Height { get; set; }

        [DataMember(Name = "left")]
        public int Left { get; set; }

        [DataMember(Name = "top")]
        public int Top { get; set; }

        [DataMember(Name = "targetPage")]
        public int TargetPage { get; set; }
    }

    /// <summary>
    /// A null IncludeMetaInfo is left out, so the service's default applies.
    /// </summary>
    [DataContract]
    public class VisualSignature
    {
        [DataMember(Name = "includeMetaInfo", EmitDefaultValue = false)]
        public bool? IncludeMetaInfo { get; set; }

        [DataMember(Name = "positions")]
        public List<VisualSignaturePosition> Positions { get; set; }
    }

    /// <summary>
    /// The answer to every intent: the token that opens it in the web app, and until when.
    /// </summary>
    [DataContract]
    public class PostIntentResponse
    {
        [DataMember(Name = "token")]
        public string Token { get; set; }

        [DataMember(Name = "tokenExpirationDate")]
        public DateTime TokenExpirationDate { get; set; }
    }
}
