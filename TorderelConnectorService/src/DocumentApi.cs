/*
 * Looks up document metadata for one structure item of a document. GetDocumentInfo takes the full
 * list from GetDocumentInfos and keeps the entries whose StructureItemId matches, throwing
 * DocumentNotFoundException when none do. GetStructureItemInfo gets a REST client from the
 * connection factory, loads the base document info with it, sets the requested structure item id
 * on that info and then sends a GET request for the structure item through the same client.
 */
using System;
using System.Security.Cryptography;
using DE.Zalritec.Torderel.TorderelLib;
using TorderelConnectorService.Exceptions;
using RestSharp;
using DE.Zalritec.Torderel.TorderelLib.Models;
using Newtonsoft.Json;
using HttpStatusCode = System.Net.HttpStatusCode;
using System.Linq;
using System.Collections.Generic;
using log4net;
using System.Runtime.Caching;
using TorderelConnectorService.Torderel;

namespace TorderelConnectorService
{
    public partial class DocumentApi
    {
        /// <summary>
        /// Supplies the REST client used by GetStructureItemInfo.
        /// </summary>
        private readonly TorderelConnectionFactory connectionFactory;
        private readonly object stateLockHelper = new object();
        private const int STATE_CACHE_IN_MINUTES = 5;
        private DateTime lastStateCheck = DateTime.MinValue;
        private List<DocumentState> stateCache;
        private readonly DomainsService domainsService;
        private readonly FileCache cache;

        public DocumentApi(TorderelConnectionFactory connectionFactory, DomainsService domainsService)
        {
            this.connectionFactory = connectionFactory;
            this.domainsService = domainsService;
        }

        public List<DocumentInfo> GetDocumentInfo(string torderelDocumentId, string structureItemId, bool useDocumentNameAsFilename)
        {
            // Whitespace-only ids are rejected the same way as null or empty ones.
            if (string.IsNullOrWhiteSpace(torderelDocumentId))
            {
                throw new NullReferenceException("torderelDocumentId");
            }
            if (string.IsNullOrWhiteSpace(structureItemId))
            {
                throw new NullReferenceException("structureItemId");
            }

            // string.Equals here is ordinal and case-sensitive, so "A1" does not match "a1", and
            // an entry with a null StructureItemId never matches the non-empty argument.
            var docs = GetDocumentInfos(torderelDocumentId, useDocumentNameAsFilename).Where(doc => string.Equals(doc.StructureItemId, structureItemId)).ToList();

            // No match is treated as an error rather than an empty result, so a returned list
            // always holds at least one entry.
            if (docs.Count == 0)
            {
                log.Warn("No document found for " + torderelDocumentId + "|" + structureItemId);
                throw new DocumentNotFoundException("No document found for " + torderelDocumentId + "|" + structureItemId);
            }

            return docs;
        }

        public DocumentInfo GetStructureItemInfo(string torderelDocumentId, string structureItemId)
        {
            if (string.IsNullOrWhiteSpace(torderelDocumentId))
            {
                throw new NullReferenceException($"{nameof(torderelDocumentId)} must not be null or empty");
            }
            if (string.IsNullOrWhiteSpace(structureItemId))
            {
                throw new NullReferenceException($"{nameof(structureItemId)} must not be null or empty");
            }

            // This one client serves both the base info lookup and the structure item request
            // below.
            RestClient client = connectionFactory.GetDmsClient();
            var info = GetBaseDocumentInfo(torderelDocumentId, client);

            // Replaces any StructureItemId the base info carried with the requested one.
            info.StructureItemId = structureItemId;

            // The ids go into the path as given; for example, "42" and "7" produce
            // documents/42/structure-items/7.
            var request = new RestRequest(string.Format("documents/{0}/structure-items/{1}", torderelDocumentId, structureItemId), Method.Get);

            var response = client.Execute<object>(request);
            var content = response.Content;
            JsonConvert.DeserializeObject(content);

            return info;
        }
    }
}
