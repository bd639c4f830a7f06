using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.helpers;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TorderelConnectorService
{
    public partial class DocumentApi
    {
        /// <summary>
        /// Loads a document with one entry per file structure item (type 1), without file content.
        /// A linked item carries the linked document's info, so the download takes the linked file;
        /// a link that cannot be followed is skipped. The selected name is the document description
        /// when wanted and not empty, otherwise the item's file name; both are offered.
        /// </summary>
        public List<DocumentInfo> GetDocumentInfos(string torderelDocumentId, bool useDocumentNameAsFilename)
        {
            if (string.IsNullOrWhiteSpace(torderelDocumentId))
            {
                throw new NullReferenceException("torderelDocumentId");
            }

            RestClient client = connectionFactory.GetDmsClient();
            DocumentInfo baseDocumentInfo = GetBaseDocumentInfo(torderelDocumentId, client);
            // The base info names the file "<description>.<extension>".
            string documentName = FilenameUtils.RemoveExtension(baseDocumentInfo.SelectedFilename);

            var request = new RestRequest($"documents/{torderelDocumentId}/structure-items", Method.Get);
            var response = client.Execute<object>(request);
            TorderelResponseValidator.Validate(response);

            var structureItems = JsonConvert.DeserializeObject(response.Content) as JArray;
            if (structureItems == null || structureItems.Count == 0)
            {
                log.Info("Unsupported amount of structure items: " + structureItems?.Count);
                throw new TorderelDocumentException(TorderelDocumentException.TorderelDocumentExceptionReason.NO_STRUCTURE_ELEMENT, ErrorContext.IGNORE);
            }

            var documentInfos = new List<DocumentInfo>();
            foreach (var entry in structureItems)
            {
                if ((int?)entry["type"] != 1)
                {
                    log.Info("Skipping structure-item " + entry["id"] + " with type " + entry["type"]);
                    continue;
                }

                string itemName = (string)entry["name"];
                DocumentInfo docInfo = baseDocumentInfo.ShallowCopy();
                docInfo.LorreTixCustomerIdentifier = Guid.NewGuid().ToString();
                docInfo.StructureItemId = (string)entry["id"];
                docInfo.DocumentFileId = (string)entry["document_file_id"];
                docInfo.OriginalFilename = itemName;
                docInfo.FileExtension = FilenameUtils.GetExtension(itemName).Replace(".", "");

                var link = entry["document_link"];
                if (link != null && link.Type != JTokenType.Null)
                {
                    // The link names the linked document, directly or as an object with its id.
                    docInfo.LinkedDocumentInfo = GetLinkedDocumentInfo((string)(link.Type == JTokenType.Object ? link["id"] : link));
                    if (docInfo.LinkedDocumentInfo == null)
                    {
                        log.Info("Skipping link-item " + docInfo.StructureItemId);
                        continue;
                    }
                    docInfo.FileExtension = docInfo.LinkedDocumentInfo.FileExtension;
                }

                // A fresh list per entry: the shallow copy would share the base document's list.
                string itemFilename = FilenameUtils.RemoveExtension(itemName);
                docInfo.AvailableFilenames = new ObservableCollection<string> { documentName, itemFilename };
                docInfo.SelectedFilename = useDocumentNameAsFilename && !string.IsNullOrWhiteSpace(documentName) ? documentName : itemFilename;
                documentInfos.Add(docInfo);
            }

            return documentInfos;
        }
    }
}
