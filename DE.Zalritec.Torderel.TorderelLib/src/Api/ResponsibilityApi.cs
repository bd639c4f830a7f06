/*
 * Fetches the full responsibility list from the responsibility client that the connection factory
 * supplies, and parses the body with Newtonsoft.Json rather than with ApiTools.
 */
#region

using System;
using System.Collections.Generic;
using DE.Zalritec.Torderel.TorderelLib.Model;
using log4net;
using Newtonsoft.Json;
using RestSharp;

#endregion

namespace DE.Zalritec.Torderel.TorderelLib.Api
{
    public class ResponsibilityApi
    {
        /// <param name="connectionFactory"></param>
        public ResponsibilityApi(TorderelConnectionFactory connectionFactory) => this.connectionFactory = connectionFactory;

        private readonly TorderelConnectionFactory connectionFactory;

        private static readonly ILog log = LogManager.GetLogger(typeof(ResponsibilityApi));

        /// <summary>
        ///     Retrieves details of the Responsibilities depending on the Domain which is configured in a separated
        ///     TorderelConnectionFactory
        /// </summary>
        /// <returns>List of responsibilities</returns>
        public List<Responsibility> GetResponsibilities()
        {
            List<Responsibility> responsibilities = new List<Responsibility>();

            // The using block disposes the client obtained from the factory once the request
            // finishes, also when an exception leaves the block.
            using (var client = this.connectionFactory.GetResponsibilityApiClient())
            {
                // A null resource sends the request to the client's base address itself, so the
                // endpoint is set entirely by how the factory configures that client.
                var localVarPath = (String)null;
                var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);

                localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");

                // make the HTTP request
                var localVarResponse = client.Execute<object>(localVarRequest);

                TorderelResponseValidator.Validate(localVarResponse);

                // This replaces the empty list created above, so a JSON body of null yields null
                // rather than an empty list.
                responsibilities = JsonConvert.DeserializeObject<List<Responsibility>>(localVarResponse.Content);
            }

            return responsibilities;
        }
    }
}
