/*
 * Wraps calls to the law service through the RestSharp client that the connection factory returns
 * from GetLawApiClient: a health probe, and reads of a file and of its parties by ID. Both read
 * methods follow the same path. Each logs, rejects an empty ID, requests a path built from the ID
 * and checks IsSuccessful, then hands the response to ApiTools.Deserialize. A failed status is
 * logged at warning level with the response body and then thrown as a plain Exception.
 */
#region

using System;
using System.Collections.Generic;
using log4net;
using RestSharp;
using DE.Zalritec.Torderel.TorderelLib.Model.Law;

#endregion

namespace DE.Zalritec.Torderel.TorderelLib.Api
{
    public class LawApi
    {
        /// <param name="connectionFactory"></param>
        public LawApi(TorderelConnectionFactory connectionFactory) => this.connectionFactory = connectionFactory;

        private readonly TorderelConnectionFactory connectionFactory;
        /// <summary>
        /// Unlike the static loggers in the other API classes, this logger is held per instance,
        /// but it still resolves to the same LawApi logger.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof(LawApi));

        /// <returns></returns>
        public bool TestEndpoint()
        {
            // Any exception thrown while getting the client or executing the request is swallowed
            // here, so the probe reports false instead of throwing.
            try
            {
                // Success means a status that RestSharp counts as successful, so a reachable
                // server that answers with an error status also yields false.
                var localVarRequest = new RestRequest("health", Method.Get);
                return this.connectionFactory.GetLawApiClient().Execute(localVarRequest).IsSuccessful;
            }
            catch (Exception e)
            {
                this.log.Debug(e.Message, e);
            }

            return false;
        }

        /// <param name="correspondencePartnerId">ID of the file</param>
        /// <returns>File</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="System.Exception"></exception>
        public File GetFile(string correspondencePartnerId)
        {
            // This is logged before the check below, so a null or empty ID still shows up in the
            // debug log before the ArgumentException is thrown.
            this.log.Debug($"Fetching file with id {correspondencePartnerId}");

            if (string.IsNullOrEmpty(correspondencePartnerId))
            {
                throw new ArgumentException("correspondencePartnerId cannot be null or empty", nameof(correspondencePartnerId));
            }

            // The ID goes into the path exactly as given, so ID 42 requests /files/42.
            var localVarRequest = new RestRequest($"/files/{correspondencePartnerId}", Method.Get);
            var localVarResponse = this.connectionFactory.GetLawApiClient().Execute(localVarRequest);

            // This API checks IsSuccessful itself rather than using TorderelResponseValidator, and
            // throws a plain Exception carrying only the status code.
            if (!localVarResponse.IsSuccessful)
            {
                this.log.Warn($"Error fetching file with id {correspondencePartnerId}: {localVarResponse.StatusCode} - {localVarResponse.Content}");
                throw new Exception($"Error fetching file with id {correspondencePartnerId}: {localVarResponse.StatusCode}");
            }

            return DE.Zalritec.Torderel.CommonLib.ApiTools.Deserialize<File>(localVarResponse);
        }

        /// <param name="correspondencePartnerId">ID of the file</param>
        /// <returns>Parties</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="System.Exception"></exception>
        public List<Party> GetParties(string correspondencePartnerId)
        {
            this.log.Debug($"Fetching parties for file with id {correspondencePartnerId}");

            if (string.IsNullOrEmpty(correspondencePartnerId))
            {
                throw new ArgumentException("correspondencePartnerId cannot be null or empty", nameof(correspondencePartnerId));
            }

            // The client is kept in a local because it is used twice: once to build the logged URL
            // and once to execute the request.
            var localVarClient = this.connectionFactory.GetLawApiClient();
            var localVarRequest = new RestRequest($"/files/{correspondencePartnerId}/parties", Method.Get);

            if (this.log.IsDebugEnabled)
                this.log.Debug($"Request URL: {localVarClient.BuildUri(localVarRequest)}");

            var localVarResponse = localVarClient.Execute(localVarRequest);


            if (!localVarResponse.IsSuccessful)
            {
                this.log.Warn($"Error fetching parties for file with id {correspondencePartnerId}: {localVarResponse.StatusCode} - {localVarResponse.Content}");
                throw new Exception($"Error fetching parties for file with id {correspondencePartnerId}: {localVarResponse.StatusCode}");
            }

            return DE.Zalritec.Torderel.CommonLib.ApiTools.Deserialize<List<Party>>(localVarResponse);
        }
    }
}
