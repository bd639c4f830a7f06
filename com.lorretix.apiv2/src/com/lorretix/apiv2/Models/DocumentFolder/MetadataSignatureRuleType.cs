using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
	/// <summary>
	/// The enumeration of possible types of workflow documents security settings as.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
	public enum MetadataSignatureRuleType
	{
		/// <summary>
		///     No visible signature is added for this <see cref="SignatureType" /> and no related metadata will be created.
		/// </summary>
		[EnumMember(Value = "Invisible")]
		Invisible,
		/// <summary>
		///     A visible signature is added for this <see cref="SignatureType" />.
		///     And related metadata will be created according to
		///     <see cref="MetadataSignatureRuleSettingsTransferObject"/> metadata configuration.
		/// </summary>
		[EnumMember(Value = "Visible")]
		Visible,
		/// <summary>
		///     Only the document id is embedded as metadata.
		/// </summary>
		[EnumMember(Value = "MetadataSignatureRuleOnlyDocumentId")]
		MetadataSignatureRuleOnlyDocumentId,
		/// <summary>
		///     The document id and the tenant's own metadata are embedded.
		/// </summary>
		[EnumMember(Value = "MetadataSignatureRuleEmbedTorderelAndCustomMetadata")]
		MetadataSignatureRuleEmbedTorderelAndCustomMetadata
	}
}
