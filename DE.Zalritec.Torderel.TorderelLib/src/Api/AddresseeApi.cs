using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.TorderelLib.Model;
using RestSharp;

namespace DE.Zalritec.Torderel.TorderelLib.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class AddresseeApi
    {
        /// <summary>
        /// Provides the clients for the connection to the Torderel API.
        /// </summary>
        private readonly TorderelConnectionFactory connectionFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddresseeApi"/> class.
        /// </summary>
        /// <param name="connectionFactory">A <see cref="TorderelConnectionFactory"/> that is providing a valid connection to the Torderel API.</param>
        public AddresseeApi(TorderelConnectionFactory connectionFactory)
        {
            // The factory is kept rather than a client, so a fresh master data client is requested
            // for every call.
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Get a specific addressee based solely on the addressee ID, without any additional dispatch data. 
        /// </summary>
        /// <param name="addresseeId">ID of the addressee</param>
        /// <param name="select">Optional. Selects specific fields to be part of the response Path. Three structures are allowed: 1. \&quot;path\&quot; only specified paths are returned 2. -\&quot;path\&quot; specified paths will be excluded 3. \&quot;path.+\&quot; all subpaths under the specified path will be returned (default: empty)</param>
        /// <param name="expand">Optional. Extends the response with associated data. The requested information is listed after the optional prefix &#39;-&#39;, comma-separated. If prefixed with a &#39;-&#39;, these fields are excluded from the response and not extended. Possible values are a) mailing: mailing id and revision number b) mailing.attachments: document ID, title and associated mailing id c) mailing.status: mailing status data (default: empty)</param>
        /// <returns>Addressee</returns>
        public Addressee AddresseesAddresseeIdGet(string addresseeId, string select = null, string expand = null)
        {
            RestRequest apiRequest = new RestRequest("/addressees/{addressee-id}")
                .AddHeader("Accept", "application/json; charset=utf-8");

            // The ID is substituted into the "{addressee-id}" placeholder of the resource path, so
            // the segment name must match the template exactly.
            _ = apiRequest.AddUrlSegment("addressee-id", ApiTools.ParameterToString(addresseeId));

            // Empty and null values add no query parameter, so the service falls back to its own
            // default of returning all fields.
            if (!string.IsNullOrEmpty(select)) { apiRequest.AddQueryParameter("select", select); }
            if (!string.IsNullOrEmpty(expand)) { apiRequest.AddQueryParameter("expand", expand); }

            // The response is read as an untyped object; the typed model is produced afterwards
            // from the same response, once validation has passed.
            RestResponse<object> response = this.connectionFactory.GetMasterDataApiClient().Execute<object>(apiRequest);

            // Validation runs before deserialization so that an error response is never turned
            // into an empty or partial addressee.
            TorderelResponseValidator.Validate(response);

            return ApiTools.Deserialize<Addressee>(response);
        }
    }
}
