using DE.Zalritec.Torderel.TorderelLib.Model;
using DE.Zalritec.Torderel.TorderelLib.Model.Custom;
using RestSharp;


namespace DE.Zalritec.Torderel.TorderelLib.Api
{
    /// <summary>
    ///     Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class VersionApi
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="VersionApi" /> class
        ///     using Configuration parameters.
        /// </summary>
        /// <param name="connectionFactory"></param>
        /// <returns></returns>
        public VersionApi(TorderelConnectionFactory connectionFactory) => this.connectionFactory = connectionFactory;

        private readonly TorderelConnectionFactory connectionFactory;


        /// <summary>
        ///     Retrieves the API version.
        /// </summary>
        /// <param name="select">
        ///     Optional. Allows you to return one to many standard columns plus optionally
        ///     ,custom columns. Only supported column names are returned. All values are case sensitive.
        ///     For a full list of attributes that you can query, click Supported attributes below. ...(optional)
        /// </param>
        /// <returns>Version</returns>
        public Version VersionGet(string select = null)
        {
            // EndPoint
            var localVarPath = "/version";

            var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);
            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");
            if (select != null)
                localVarRequest.AddQueryParameter("select", select);

            // make the HTTP request
            var localVarResponse = this.connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);
            // Validation must precede deserialization so an error body is never parsed as a
            // Version.
            TorderelResponseValidator.Validate(localVarResponse);
            return DE.Zalritec.Torderel.CommonLib.ApiTools.Deserialize<Version>(localVarResponse);
        }

        /// <summary>
        /// Uses the DMS client, so "/info" resolves against the DMS base path rather than master
        /// data.
        /// </summary>
        public DmsVersion DmsVersionGet()
        {
            // EndPoint
            var localVarPath = "/info";
            var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);
            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");

            // make the HTTP request
            var localVarResponse = this.connectionFactory.GetDmsClient().Execute<object>(localVarRequest);

            TorderelResponseValidator.Validate(localVarResponse);
            return DE.Zalritec.Torderel.CommonLib.ApiTools.Deserialize<DmsVersion>(localVarResponse);
        }
    }
}
