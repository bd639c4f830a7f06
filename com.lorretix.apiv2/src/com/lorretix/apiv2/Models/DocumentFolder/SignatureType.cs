/*
 * Both Json.NET and System.Text.Json write these as member names; the implicit values run 0 to 10,
 * so Simple is 1 here but 7 in Models.SignatureType.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
	/// <summary>
	/// Different signature types.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
	public enum SignatureType
	{
		Confirmation,
		Simple,
		Advanced,
		Qualified,
		Delegated,
		AdvancedESeal,
		QualifiedESeal,

		Information,
		
		ZertesAdvanced,
		
		ZertesQualified,

		ElectronicParaphSignature
    }
}
