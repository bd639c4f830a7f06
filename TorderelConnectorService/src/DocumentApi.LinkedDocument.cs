/*
 * Resolves a linked document into a LinkedDocumentInfo by fetching its structure items from the
 * DMS client. Only a single item of type 1 that is not itself a link is accepted; any other shape
 * is logged and gives null.
 */
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Models;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.IO;

namespace TorderelConnectorService
{
    public partial class DocumentApi
    {
        private LinkedDocumentInfo GetLinkedDocumentInfo(string linkedDocumentId)
        {
            log.Info($"Checking linked document {linkedDocumentId}");

            LinkedDocumentInfo result = null;

            using (var client = connectionFactory.GetDmsClient())
            {
                var request = new RestRequest($"documents/{linkedDocumentId}/structure-items", Method.Get);
                var response = client.Execute<object>(request);

                TorderelResponseValidator.Validate(response);

                dynamic json = JsonConvert.DeserializeObject(response.Content);

                // Content that deserializes to nothing ends the lookup with null.
                if (json == null)
                {
                    return null;
                }

                // Exactly one structure item is required, so an empty array and several items both
                // return null.
                if (json.Count != 1)
                {
                    log.Info("unsupported amount of linked documents: " + json.Count);
                    return null;
                }

                dynamic structureItem = json[0];

                if (structureItem.type != 1)
                {
                    log.Info("Structure-item " + structureItem.id + " with type " + structureItem.type + " is not supported");
                    return null;
                }

                // An item with a document_link would point on to another document, so it is
                // rejected instead of being followed.
                if (structureItem.document_link != null)
                {
                    log.Info("Structure-item " + structureItem.id + " is a link - nested links are not supported");
                    return null;
                }

                result = new LinkedDocumentInfo();
                result.Id = linkedDocumentId;
                // The extension is taken from the item's name without its dot, so "report.pdf"
                // gives "pdf" and a name with no extension gives an empty string.
                result.FileExtension = Path.GetExtension(structureItem.name.Value).Replace(".", "");
                result.StructureItemId = structureItem.id;
                result.DocumentFileId = structureItem.document_file_id;
            }

            return result;
        }
    }
}
