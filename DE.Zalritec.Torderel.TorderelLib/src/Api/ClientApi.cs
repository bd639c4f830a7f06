using System.Collections.Generic;
using System.Net;
using CommonLib = DE.Zalritec.Torderel.CommonLib;
using log4net;
using RestSharp;
using DE.Zalritec.Torderel.TorderelLib.Model;
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedParameter.Global
// ReSharper disable InconsistentNaming

namespace DE.Zalritec.Torderel.TorderelLib.Api
{
    /// <summary>
    ///     Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class ClientApi
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ClientApi));
        private readonly TorderelConnectionFactory connectionFactory;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ClientApi" /> class
        ///     using Configuration parameters.
        /// </summary>
        /// <param name="connectionFactory"></param>
        /// <returns></returns>
        public ClientApi(TorderelConnectionFactory connectionFactory) => this.connectionFactory = connectionFactory;


        /// <summary>
        ///     Retrieves the client information for a given clientId.
        /// </summary>
        /// <param name="clientId">Client ID/TORDEREL ID</param>
        /// <returns></returns>
        public ModelClient ClientsClientIdGet(string clientId)
        {
            var localVarPath = "/clients/{client-id}";

            var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);
            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");
            // The URL segment name must match the placeholder in the path exactly, or the literal
            // "{client-id}" is sent.
            localVarRequest.AddUrlSegment("client-id", clientId);

            // make the HTTP request
            var localVarResponse = connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);

            // A missing client is reported as null instead of an exception, so this check must run
            // before Validate, which would otherwise see the 404 as an error.
            if (localVarResponse.StatusCode == HttpStatusCode.NotFound)
            {
                log.Info($"no client for client-id '{clientId}' found");
                return null;
            }

            // Any other failing status is left to the shared validator; deserialization only runs
            // once it has passed.
            TorderelResponseValidator.Validate(localVarResponse);
            return CommonLib.ApiTools.Deserialize<ModelClient>(localVarResponse);
        }


        /// <summary>
        ///     Implemented as of v2.0.
        ///     Retrieves the responsibilities for a given clientId.
        /// </summary>
        /// <param name="clientId">Client ID/TORDEREL ID</param>
        /// <returns></returns>
        public List<Responsibility> ClientsClientIdResponsibilitiesGet(string clientId)
        {
            var localVarPath = "/clients/{client-id}/responsibilities";

            var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);

            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");
            localVarRequest.AddUrlSegment("client-id", clientId);

            // make the HTTP request
            var localVarResponse = connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);

            TorderelResponseValidator.Validate(localVarResponse);
            return CommonLib.ApiTools.Deserialize<List<Responsibility>>(localVarResponse);
        }

        /// <summary>
        /// Queries the top-level responsibilities endpoint filtered by employee, not a client
        /// path.
        /// </summary>
        public List<Responsibility> ResponsibilitiesGetForEmployee(string employeeId)
        {
            var localVarPath = "/responsibilities";

            var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);

            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");
            // The employee ID is placed into the filter expression unquoted, so an ID with spaces
            // changes the expression.
            localVarRequest.AddQueryParameter("filter", CommonLib.ApiTools.ParameterToString($"employee_id eq {employeeId}"));

            var localVarResponse = connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);
            TorderelResponseValidator.Validate(localVarResponse);
            return CommonLib.ApiTools.Deserialize<List<Responsibility>>(localVarResponse);
        }

        /// <summary>
        /// Both parameters are optional; when null, no query parameter is added and every client
        /// visible to the connection is returned.
        /// </summary>
        public List<ModelClient> ClientsGet(string select = null, string filter = null)
        {
            var localVarPath = "/clients";
            var localVarQueryParams = new List<KeyValuePair<string, string>>();

            // query params
            if (select != null)
                localVarQueryParams.AddRange(
                    CommonLib.ApiTools.ParameterToKeyValuePairs("", "select", select));
            if (filter != null)
                localVarQueryParams.AddRange(
                    CommonLib.ApiTools.ParameterToKeyValuePairs("", "filter", filter));

            // Unlike the other calls in this class, no Accept header is set here.
            var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);
            foreach (var queryParam in localVarQueryParams)
                localVarRequest.AddQueryParameter(queryParam.Key, queryParam.Value);


            // make the HTTP request
            var localVarResponse = connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);
            TorderelResponseValidator.Validate(localVarResponse);
            // Uses the untyped Deserialize overload, so the cast must match the type passed in.
            return (List<ModelClient>) CommonLib.ApiTools.Deserialize(localVarResponse, typeof(List<ModelClient>));
        }
    }
}
