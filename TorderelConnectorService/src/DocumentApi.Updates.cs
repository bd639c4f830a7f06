/*
 * Wraps REST calls to the Torderel document service, each method opening its own client from
 * connectionFactory inside a using block. Document states are loaded once and cached under a lock,
 * and UpdateState resolves a state name to its id through that cache before sending a PUT.
 * UpdateComment first reads the current note with GetNoteInformation, then writes the new comments
 * ahead of the old text. File content is always uploaded on its own first (UploadContent), and the
 * returned file id is then either placed on an existing structure item or added as a new one.
 */
namespace TorderelConnectorService
{
    using DE.Zalritec.Torderel.TorderelLib;
    using DE.Zalritec.Torderel.TorderelLib.Models;
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Runtime.Caching;

    /// <summary>
    /// Access to torderel document services
    /// </summary>
    public partial class DocumentApi
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DocumentApi));

        /// <summary>
        /// Posts a message to the document's dispatcher-information endpoint. Only 204 No Content
        /// counts as success; any other status is logged along with the response body and then
        /// raised as an exception, whereas UpdateState returns false in the same case.
        /// </summary>
        public void AddDispatcherInformation(string torderelDocumentId, string message)
        {
            log.Debug("AddDocumentInfo(" + torderelDocumentId + ", " + message);

            using (var client = connectionFactory.GetDmsClient())
            {
                var body = new
                {
                    receivingSystem = "ZENLEVIO Sign TORDEREL Connector",
                    message = message
                };

                var request = new RestRequest($"documents/{torderelDocumentId}/dispatcher-information", Method.Post);

                request.AddJsonBody(body);


                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    log.Warn($"Error updating document state - the server returned {response.StatusCode}");
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        log.Warn(response.Content);
                    }

                    throw new Exception($"Error updating document state - the server returned {response.StatusCode}");
                }
            }
        }

        /// <summary>
        /// Returns false, without throwing, when the state name is unknown or the server does not
        /// answer 204; an exception can still come from GetStatesAndIds when the state list has to
        /// be reloaded.
        /// </summary>
        public bool UpdateState(string torderelDocumentId, string state)
        {
            log.Debug("UpdateDocumentToState(" + torderelDocumentId + ", " + state + ")");

            using (var client = connectionFactory.GetDmsClient())
            {
                // The match is an exact, case-sensitive comparison with the state's name. If two
                // states share a name, the first one in the cached list wins.
                var documentState = GetStatesAndIds().Where(st => st.Description == state).FirstOrDefault();
                if (documentState == null)
                {
                    log.Warn($"State {state} not found.");
                    return false;
                }

                var body = new
                {
                    documentId = torderelDocumentId,
                    documentStateId = documentState.Id
                };
                var request = new RestRequest($"documents/{torderelDocumentId}", Method.Put);
                request.AddJsonBody(body);

                log.Info($"Updating {torderelDocumentId} to state {documentState?.Id} / '{documentState?.Description}'");

                log.Info($"Uri: {client.BuildUri(request)}");

                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    log.Warn($"Error updating document state - the server returned {response.StatusCode}");
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        log.Warn(response.Content);
                    }
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// IsPopup is nullable, so a document that has no note or no popup flag can be told apart
        /// from one whose popup is explicitly false.
        /// </summary>
        private class NoteInformation
        {
            public string Text { get; set; }
            public bool? IsPopup { get; set; }
        }

        private NoteInformation GetNoteInformation(string torderelDocumentId)
        {
            var result = new NoteInformation();

            using (var client = connectionFactory.GetDmsClient())
            {
                var request = new RestRequest($"documents/{torderelDocumentId}", Method.Get);
                log.Info($"Loading document {torderelDocumentId} from {client.BuildUri(request)}");
                var response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    log.Warn($"Error fetching document information - the server returned {response.StatusCode}");
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        log.Warn(response.Content);
                    }
                    // Null signals a failed read; UpdateComment then stops without writing, so
                    // the existing note is kept.
                    return null;
                }

                // Reads the response as a dynamic JSON object, so a missing note property gives
                // null, and the ?. then leaves both fields null instead of throwing.
                dynamic responseObject = JsonConvert.DeserializeObject(response.Content);

                result.Text = responseObject.note?.text;
                result.IsPopup = responseObject.note?.popup;

                log.Debug($"NoteInformation: {result?.IsPopup} | {result?.Text}");
                return result;
            }
        }

        /// <summary>
        /// fetches all available states with the relevant ids in order to use them
        /// </summary>
        /// <returns>List<DocumentState> with the results</returns>
        /// <remarks>
        /// As the base data for this data cannot be changed during runtime seriously, we cache it 
        /// and update it only periodically. (The cache is only 5 minutes before refresh.)
        /// </remarks>
        public List<DocumentState> GetStatesAndIds()
        {
            // The lock stops concurrent callers from reloading the list at the same time. A null
            // cache forces the first load, and after that the list is fetched again only once the
            // age of the last load is more than STATE_CACHE_IN_MINUTES minutes.
            lock (stateLockHelper)
            {
                if (stateCache == null || (DateTime.Now - lastStateCheck).TotalMinutes > STATE_CACHE_IN_MINUTES)
                {
                    using var client = connectionFactory.GetDmsClient();
                    var request = new RestRequest("documentstates", Method.Get);
                    var response = client.Execute<object>(request);

                    // When validation throws, stateCache and lastStateCheck keep their previous
                    // values, so the next call tries the load again.
                    TorderelResponseValidator.Validate(response);

                    stateCache = JArray.Parse(response.Content).Select
                    (stateInfo => new DocumentState
                    {
                        Id = (long)stateInfo["id"],
                        Description = (string)stateInfo["name"],
                    }).ToList();

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Available states");
                        foreach (var documentState in stateCache)
                        {
                            log.Debug(documentState.Id.ToString() + " - " + documentState.Description);
                        }
                    }

                    // The timestamp is set only after a successful parse, so the cache age is
                    // measured from the last good load.
                    lastStateCheck = DateTime.Now;
                }
            }
            return stateCache;
        }

        public void UpdateComment(string torderelDocumentId, string[] comments, bool showCommentOnDocumentOpening)
        {
            log.Debug("Updating comment");
            // A null or empty array returns before any request, so the document's note is left as
            // it is.
            if (comments == null || comments.Length == 0)
            {
                log.Debug("No comments provided - skipping");
                return;
            }
            using (var client = connectionFactory.GetDmsClient())
            {
                // When the document cannot be read, nothing is written, as the existing note
                // text would be replaced rather than extended.
                var noteInformation = GetNoteInformation(torderelDocumentId) ?? throw new Exception($"Error fetching document information for {torderelDocumentId}");
                // Popup can only be switched on here, never off. For example, stored null with
                // false gives false, stored false with true gives true, and stored true with false
                // stays true.
                noteInformation.IsPopup = noteInformation.IsPopup ?? showCommentOnDocumentOpening;
                noteInformation.IsPopup = showCommentOnDocumentOpening ? true : noteInformation.IsPopup;

                noteInformation.Text = noteInformation.Text ?? "";
                log.Debug("Existing comment: " + noteInformation.Text);
                // A separator is added only when real text exists. Text that is only whitespace is
                // kept as it is and ends up appended directly after the new comments.
                if (!string.IsNullOrWhiteSpace(noteInformation.Text))
                {
                    noteInformation.Text = "\r\n\r\n" + noteInformation.Text;
                }
                // New comments go in front, newest block first. For example, comments {"A","B"}
                // with existing "Old" give "A\r\n\r\nB\r\n\r\nOld".
                noteInformation.Text = string.Join("\r\n\r\n", comments) + noteInformation.Text;
                log.Debug("New comment: " + noteInformation.Text);

                var body = new
                {
                    documentId = torderelDocumentId,
                    note = new
                    {
                        text = noteInformation.Text,
                        popup = noteInformation.IsPopup.Value
                    }
                };

                var request = new RestRequest($"documents/{torderelDocumentId}", Method.Put);
                request.AddJsonBody(body);
                var response = client.Execute(request);

                TorderelResponseValidator.Validate(response);
                log.Debug("Comment updated");
            }
        }

        /// <summary>
        /// Builds one name per non-empty entry in each info's AvailableFilenames, adding that
        /// info's extension. For example, names {"report", "", "copy"} with extension "pdf" give
        /// "report.pdf" and "copy.pdf".
        /// </summary>
        internal string[] GetFilenames(string torderelDocumentId)
        {
            var infos = GetDocumentInfosWithoutFileContent(torderelDocumentId);
            var result = new List<string>();

            foreach (var info in infos)
            {
                foreach (var filename in info.AvailableFilenames)
                {
                    if (!string.IsNullOrEmpty(filename))
                    {
                        result.Add(filename + "." + info.FileExtension);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Updates a structure items content
        /// </summary>
        public void UpdateDocument(string torderelDocumentId, string structureItemId, string filename, byte[] fileContent)
        {
            // The content is uploaded through UploadContent's own client, and this outer client is
            // used only for the PUT that points the structure item at the new file id.
            using (var dmsClient = connectionFactory.GetDmsClient())
            {
                var fileId = UploadContent(fileContent);

                log.Info($@"Uploading {torderelDocumentId}|{structureItemId} to fileId {fileId}");

                // PUT document
                var timestamp = GetTimestamp();
                // reference carries the structure item id given by the caller. Document date and
                // copy date share one timestamp, so both fields hold the same value.
                var docBody = new
                {
                    reference = structureItemId,
                    fileId = fileId,
                    referenceValue = filename,
                    documentDate = timestamp,
                    copyDocumentDate = timestamp,
                };

                var request = new RestRequest($"documents/{torderelDocumentId}/structure-items/{structureItemId}", Method.Put);
                request.AddJsonBody(docBody);
                var response = dmsClient.Execute(request);

                TorderelResponseValidator.Validate(response);
                log.Info($@"Update of {torderelDocumentId}|{structureItemId} to fileId {fileId} done");
            }
        }

        private string UploadContent(byte[] fileContent)
        {
            string result;
            using (var client = connectionFactory.GetDmsClient())
            {
                // The bytes are sent as the raw request body with type application/octet-stream,
                // not as a multipart form.
                var request = new RestRequest("document-files/", Method.Post);
                request.AddParameter(new BodyParameter("", fileContent, "application/octet-stream", DataFormat.Binary));

                log.Info($@"Uploading ({fileContent.Length} bytes)");

                var response = client.Execute<object>(request);

                TorderelResponseValidator.Validate(response);

                dynamic data = JsonConvert.DeserializeObject(response.Content);
                // The server's reply must be JSON with an id property; that value becomes the file
                // id used by the structure-item calls.
                result = data.id;
                log.Info($@"Resulting FileId: {result}");
            }

            return result;
        }

        public void AddFileToExistingDocument(string torderelDocumentId, string filename, byte[] fileContent)
        {
            using (var dmsClient = connectionFactory.GetDmsClient())
            {
                // check that the document exists before uploading the content
                GetBaseDocumentInfo(torderelDocumentId, dmsClient);

                var fileId = UploadContent(fileContent);

                log.Info($@"{filename} saved as {fileId}");
                log.Info($@"Creating new document in {torderelDocumentId} for fileId {fileId}");

                // A new structure item is always created with reference 1, whatever the document
                // already contains.
                var reference = 1;
                var timestamp = GetTimestamp();
                var docBody = new
                {
                    reference = reference,
                    fileId = fileId,
                    referenceValue = filename,
                    documentDate = timestamp,
                    copyDocumentDate = timestamp,
                };

                // POST on the structure-items collection adds an item. This differs from
                // UpdateDocument, which does a PUT on one item's URL to replace it.
                var request = new RestRequest($"documents/{torderelDocumentId}/structure-items", Method.Post);
                request.AddJsonBody(docBody);

                var response = dmsClient.Execute(request);

                TorderelResponseValidator.Validate(response);
                log.Info($@"Creation of new document in {torderelDocumentId} for fileId {fileId} done");
            }
        }

        /// <summary>
        /// Formats the given time, or the current local time, one minute earlier in round-trip "O"
        /// format. For example, a local 10:30:00 becomes 10:29:00 with seven fraction digits and
        /// the local UTC offset.
        /// </summary>
        private string GetTimestamp(DateTime? dt = null)
        {
            // one minute in the past
            return (dt ?? DateTime.Now).AddMinutes(-1).ToString("O");
        }
    }
}
