/*
 * Lists the files held under a Torderel document's structure item. It loads the base document
 * info, requests the structure items for its structure id, and turns each type-1 item without a
 * document link into its own DocumentInfo, derived from a shallow copy of the base. A null or
 * empty item list ends in an exception; other items are logged and skipped.
 */
using DE.Zalritec.Torderel.CommonLib.helpers;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.Storage.Dao;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorderelConnectorService
{
    public partial class DocumentApi
    {
        public List<DocumentInfo> GetDocumentInfosWithoutFileContent(string torderelDocumentId)
        {
            using RestClient client = connectionFactory.GetDmsClient();
            List<DocumentInfo> documentInfos = new List<DocumentInfo>();
            DocumentInfo baseDocumentInfo = GetBaseDocumentInfo(torderelDocumentId, client);

            string structureId = baseDocumentInfo.StructureItemId;

            RestRequest structureRequest = new RestRequest(string.Format("documents/{0}/structure-items/{1}", torderelDocumentId, structureId));
            RestResponse<Object> structureResponse = client.Execute<Object>(structureRequest);

            TorderelResponseValidator.Validate(structureResponse);

            dynamic structureItems = JsonConvert.DeserializeObject(structureResponse.Content);
            // A null result and an empty array both raise the exception; for null the logged count
            // is empty.
            if (structureItems == null || structureItems?.Count == 0)
            {
                log.Info("Unsupported amount of structure items: " + structureItems?.Count);
                throw new TorderelDocumentException(TorderelDocumentException.TorderelDocumentExceptionReason.NO_STRUCTURE_ELEMENT, DE.Zalritec.Torderel.CommonLib.ErrorContext.IGNORE);
            }

            foreach (var entry in structureItems)
            {
                // Only type-1 items produce entries; every other type is logged and left out.
                if (entry.type != 1)
                {
                    log.Info("Skipping structure-item " + entry.id + " with type " + entry.type);
                }
                else
                {
                    if (entry.document_link == null)
                    {
                        DocumentInfo docInfo = baseDocumentInfo.ShallowCopy();
                        // Each copy gets a fresh GUID, so entries from one structure never share
                        // this identifier.
                        docInfo.LorreTixCustomerIdentifier = Guid.NewGuid().ToString();
                        docInfo.SelectedFilename = FilenameUtils.RemoveExtension(entry.name.Value);
                        // Every dot in the returned extension is removed, so ".pdf" becomes "pdf".
                        docInfo.FileExtension = FilenameUtils.GetExtension(entry.name.Value).Replace(".", "");
                        docInfo.StructureItemId = entry.id;
                        // Its own list with the item's name: the shallow copy would share the base's empty one.
                        docInfo.AvailableFilenames = new ObservableCollection<string> { docInfo.SelectedFilename };
                        documentInfos.Add(docInfo);
                    }
                    else
                    {
                        // A link that is the only item gets an extra warning, and the method then
                        // returns an empty list rather than throwing.
                        if (structureItems.Count == 1)
                        {
                            log.Warn("Sie haben versucht einen Dokumenten-Link zu verarbeiten");
                        }
                        log.Info("Skipping link-item " + entry.id + " with type " + entry.type);
                    }
                }
            }

            return documentInfos;
        }
    }
}
