/*
 * Reads relationship types and relationships from the master-data service. Both methods turn an
 * optional select and filter into query pairs with ApiTools.ParameterToKeyValuePairs and add each
 * pair to a GET request. They then run the request on the master-data client, pass the response to
 * TorderelResponseValidator and deserialize the body into a typed list.
 */
using System.Collections.Generic;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.TorderelLib.Model;
using RestSharp;

namespace DE.Zalritec.Torderel.TorderelLib.Api
{
    public class RelationshipApi
    {
        public RelationshipApi(TorderelConnectionFactory connectionFactory) => this.connectionFactory = connectionFactory;

        private readonly TorderelConnectionFactory connectionFactory;

        /// <summary>
        /// The filter defaults to standard eq true, so a call with no arguments returns only
        /// standard types. Passing filter: null explicitly drops that condition and sends no filter
        /// parameter.
        /// </summary>
        public List<RelationshipType> RelationshipTypesGet(string select = null, string filter = "standard eq true")
        {
            var localVarPath = "/relationship-types";
            var localVarQueryParams = new List<KeyValuePair<string, string>>();

            // query params
            if (select != null)
                localVarQueryParams.AddRange(
                    ApiTools.ParameterToKeyValuePairs("", "select", select));
            if (filter != null)
                localVarQueryParams.AddRange(
                    ApiTools.ParameterToKeyValuePairs("", "filter", filter));

            var localVarRequest = new RestRequest(localVarPath, Method.Get);

            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");
            // Pairs are collected first and then copied onto the request, so when neither select
            // nor filter is given the request carries only the Accept header.
            foreach (var queryParam in localVarQueryParams)
                localVarRequest.AddQueryParameter(queryParam.Key, queryParam.Value);


            // make the HTTP request
            var localVarResponse = connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);
            TorderelResponseValidator.Validate(localVarResponse);
            // The non-generic Deserialize returns object, so the result is cast, and a value of
            // another type would throw an InvalidCastException here.
            return (List<RelationshipType>) ApiTools.Deserialize(localVarResponse, typeof(List<RelationshipType>));
        }

        /// <summary>
        /// Unlike RelationshipTypesGet, the filter here has no default, so calling
        /// RelationshipsGet() with no arguments sends no query parameters at all.
        /// </summary>
        public List<Relationship> RelationshipsGet(string select = null, string filter = null)
        {
            var localVarPath = "/relationships";
            var localVarQueryParams = new List<KeyValuePair<string, string>>();

            // query params
            if (select != null)
                localVarQueryParams.AddRange(
                    ApiTools.ParameterToKeyValuePairs("", "select", select));
            if (filter != null)
                localVarQueryParams.AddRange(
                    ApiTools.ParameterToKeyValuePairs("", "filter", filter));

            var localVarRequest = new RestRequest(localVarPath, Method.Get);

            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");
            foreach (var queryParam in localVarQueryParams)
                localVarRequest.AddQueryParameter(queryParam.Key, queryParam.Value);


            // make the HTTP request
            var localVarResponse = connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);
            TorderelResponseValidator.Validate(localVarResponse);
            return (List<Relationship>) ApiTools.Deserialize(localVarResponse, typeof(List<Relationship>));
        }
    }
}
