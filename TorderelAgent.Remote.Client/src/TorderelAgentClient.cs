/*
 * Wraps the agent service's REST API in synchronous calls. Each public method takes a fresh
 * RestClient from the connection factory and disposes it after one request. It stamps the request
 * with the caller's Windows account through AddDefaultParameters and hands the response to
 * TorderelAgentResponseValidator, which throws on any failed call. SaveRemote and
 * GetCurrentDataVersion let that exception reach the caller; the other methods catch it, log a
 * warning and fall back to an empty list, null, false or nothing. IsAvailable and IsCorrectVersion
 * are built on GetProduct and GetVersion.
 */
using DE.Zalritec.Torderel.Storage.Models;
using log4net;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Text.Json;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.CommonLib.Events;

namespace TorderelAgent.Remote.Client
{
    public class TorderelAgentClient
    {
        private readonly TorderelAgentConnectionFactory connectionFactory;
        /// <summary>
        /// Read once in the constructor, so every request from this instance carries the identity
        /// the process had at that moment.
        /// </summary>
        private readonly string currentUser;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public TorderelAgentClient(TorderelAgentConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
            this.currentUser = WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Posts the group as a JSON body and repeats its account as a query parameter; validation
        /// errors are not caught here and propagate to the caller.
        /// </summary>
        public void SaveRemote(GroupWithDocuments groupWithDocuments)
        {
            log.Debug($"Sending information to central server");

            using (var client = connectionFactory.GetAgentApiClient())
            {
                var request = new RestRequest("document-group", Method.Post);
                AddDefaultParameters(request);
                request.AddJsonBody(groupWithDocuments);
                request.AddParameter("lorreTixAccount", groupWithDocuments.DocumentGroup.LorreTixAccount, ParameterType.QueryString);

                var result = client.Execute(request);
                TorderelAgentResponseValidator.Validate(result);
            }

            log.Debug($"Done");
        }

        /// <summary>
        /// RestSharp deserializes the body straight into an int; unlike most methods here, failures
        /// throw instead of returning a fallback.
        /// </summary>
        public int GetCurrentDataVersion()
        {
            log.Debug($"GetCurrentDataVersion()");

            using (var client = connectionFactory.GetAgentApiClient())
            {
                var request = new RestRequest("document/dataVersion", Method.Get);
                AddDefaultParameters(request);
                var result = client.Execute<int>(request);
                TorderelAgentResponseValidator.Validate(result);

                var dataVersion = result.Data;

                log.Debug($"CurrentDataVersion: {dataVersion}");

                return dataVersion;
            }
        }

        /// <summary>
        /// Any failure ends in an empty list, including a body of JSON null that makes the loop
        /// below throw, so callers cannot tell an error from an account with no documents.
        /// </summary>
        public List<DocumentGroupWithDocuments> ReadRemoteDocuments(string lorreTixAccount)
        {
            log.Debug("ReadRemoteDocuments(" + lorreTixAccount + ")");

            try {
                using (var client = connectionFactory.GetAgentApiClient())
                {
                    var request = new RestRequest("document-group", Method.Get);
                    AddDefaultParameters(request);
                    request.AddParameter("lorreTixAccount", lorreTixAccount, ParameterType.QueryString);

                    var response = client.Execute(request);
                    TorderelAgentResponseValidator.Validate(response);

                    var responseData = JsonSerializer.Deserialize<GroupWithDocuments[]>(response.Content);

                    var sortedDocumentGroups = new List<DocumentGroupWithDocuments>();
                    // Each received entry is rewrapped as a DocumentGroupWithDocuments built from
                    // its group and its documents.
                    foreach (var entry in responseData)
                    {
                        var item = new DocumentGroupWithDocuments(entry.DocumentGroup, entry.Documents);
                        sortedDocumentGroups.Add(item);
                    }

                    // Newest first by Created: groups created at 09:00 and 10:00 come back as
                    // 10:00, then 09:00.
                    return sortedDocumentGroups.OrderByDescending(entry => entry.Created).ToList();
                }
            }
            catch (Exception exc)
            {
                log.Warn(exc);
                return new List<DocumentGroupWithDocuments>();
            }
        }

        public bool IsAvailable()
        {
            try
            {
                var product = GetProduct();
                // Exact, case-sensitive match on the product name; a null from a failed GetProduct
                // compares false.
                return "FP SIGN TORDEREL Connector Agent Service".Equals(product);
            }
            catch (Exception exc)
            {
                log.Warn(exc);
            }
            return false;
        }

        /// <summary>
        /// A failed GetVersion returns null, which never equals the expected value, so it is logged
        /// as a mismatch with an empty server version and yields false.
        /// </summary>
        public bool IsCorrectVersion()
        {
            try
            {
                string serverVersion = GetVersion();
                string expectedVersion = Constants.AgentService.PROTOCOL_VERSION;
                bool result = expectedVersion.Equals(serverVersion);
                if (result)
                {
                    log.Debug($"{expectedVersion} == {serverVersion} = {result}");
                }
                else
                {
                    log.Warn($"API version mismatch: {expectedVersion} != {serverVersion}");
                }

                return result;
            }
            catch (Exception exc)
            {
                log.Warn(exc);
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing on any failure, which IsCorrectVersion relies on.
        /// </summary>
        public string GetVersion()
        {
            log.Debug($"GetVersion()");
            try
            {
                using (var client = connectionFactory.GetAgentApiClient())
                {
                    var request = new RestRequest("info/version", Method.Get);
                    AddDefaultParameters(request);
                    var response = client.Execute(request);
                    TorderelAgentResponseValidator.Validate(response);

                    // The endpoint returns a JSON string, so the body is deserialized to strip the
                    // quotes: the body "2", quotes included, becomes 2.
                    var version = JsonSerializer.Deserialize<string>(response.Content);

                    log.Debug($"server protocol version: {version}");

                    return version;
                }
            }
            catch (Exception exc)
            {
                log.Warn(exc);
                return null;
            }
        }

        public string GetProduct()
        {
            log.Debug($"GetProduct()");
            try
            {
                using (var client = connectionFactory.GetAgentApiClient())
                {
                    var request = new RestRequest("info/product", Method.Get);
                    AddDefaultParameters(request);
                    var response = client.Execute(request);
                    TorderelAgentResponseValidator.Validate(response);

                    var product = JsonSerializer.Deserialize<string>(response.Content);

                    log.Debug(product);

                    return product;
                }
            }
            catch (Exception exc)
            {
                log.Warn(exc);
                return null;
            }
        }


        public List<Event> GetEvents(string lorreTixAccount)
        {
            log.Debug($"GetEvents({lorreTixAccount})");
            try
            {
                using (var client = connectionFactory.GetAgentApiClient())
                {
                    var request = new RestRequest("events", Method.Get);
                    AddDefaultParameters(request);
                    request.AddParameter("lorreTixAccount", lorreTixAccount, ParameterType.QueryString);
                    var response = client.Execute(request);
                    TorderelAgentResponseValidator.Validate(response);

                    // A body of JSON null deserializes to null and is returned as is; only
                    // exceptions produce the empty list below.
                    return JsonSerializer.Deserialize<List<Event>>(response.Content);
                }
            }
            catch (Exception exc)
            {
                log.Warn(exc);
                return new List<Event>();
            }
        }

        /// <summary>
        /// Asks the service with a PUT to fetch data for the account; failures are only logged, so
        /// the caller gets no signal.
        /// </summary>
        public void TriggerUpdate(string lorreTixAccount)
        {
            log.Debug($"Triggering Update for {lorreTixAccount}");
            try
            {
                using (var client = connectionFactory.GetAgentApiClient())
                {
                    var request = new RestRequest("fetch", Method.Put);
                    AddDefaultParameters(request);
                    request.AddParameter("lorreTixAccount", lorreTixAccount, ParameterType.QueryString);
                    var response = client.Execute(request);
                    TorderelAgentResponseValidator.Validate(response);
                }
            }
            catch (Exception exc)
            {
                log.Warn(exc);
            }
        }

        private void AddDefaultParameters(RestRequest request)
        {
            var user = currentUser;
            if (!string.IsNullOrEmpty(user))
            {
                user = Uri.EscapeDataString(user);
            }
            request.AddHeader("x-fp-dbs-domain-user", user);
        }

        public void DeleteByGroupId(int groupId)
        {
            try
            {
                log.Debug($"DeleteByGroupId({groupId})");
                // The using declaration disposes the client when the try block ends. The id
                // replaces the {id} placeholder in the path, and any failure is only logged.
                using var client = connectionFactory.GetAgentApiClient();
                var request = new RestRequest("document-group/{id}", Method.Delete)
                    .AddUrlSegment("id", groupId);
                AddDefaultParameters(request);
                var response = client.Execute(request);
                TorderelAgentResponseValidator.Validate(response);
            }
            catch (Exception exc)
            {
                log.Warn(exc);
            }
        }

        public void DeleteByDocumentId(int documentId)
        {
            try
            {
                log.Debug($"DeleteByDocumentId({documentId})");
                // Same pattern as DeleteByGroupId, against the single-document path.
                using var client = connectionFactory.GetAgentApiClient();
                var request = new RestRequest("document/{id}", Method.Delete)
                    .AddUrlSegment("id", documentId);
                AddDefaultParameters(request);
                var response = client.Execute(request);
                TorderelAgentResponseValidator.Validate(response);
            }
            catch (Exception exc)
            {
                log.Warn(exc);
            }
        }
    }
}
