using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace com.lorretix.apiv2.Models.DocumentFolder
{
	/// <summary>
	///     The tag types from Enumeration for workflow tags.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
	public enum WorkflowTagType
	{
		/// <summary>
		///     The private
		/// </summary>
		Private,

		/// <summary>
		///     The company
		/// </summary>
		Company,

		/// <summary>
		///     The public
		/// </summary>
		Public
	}
}
