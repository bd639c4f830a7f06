using System;
using System.Diagnostics;
using System.Runtime.Caching;
using log4net;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.CommonLib;
using RestSharp;



namespace TorderelConnectorService
{
    public partial class DocumentApi
    {
        /// <summary>
        /// Fills documentInfo.FileContent in place, taking it from the cache when present and
        /// otherwise downloading it; throws if the result is null or empty, so callers never get an
        /// empty file back.
        /// </summary>
        public void DownloadDocumentContents(DocumentInfo documentInfo)
        {
            var documentFileId = documentInfo.DocumentFileId;

            // The timing covers the cache lookup as well, so the logged seconds are not pure
            // download time.
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // if a linked document is found, use it instead
            // this is used to download the converted version of a PDF document
            // instead of the unconverted original Document
            if (documentInfo.LinkedDocumentInfo?.DocumentFileId != null)
            {
                documentFileId = documentInfo.LinkedDocumentInfo.DocumentFileId;
            }

            // Attempt to get cached value
            if (cache?.Contains(documentFileId) ?? false)
            {
                log.Info("Using cached document for DocumentFileId " + documentFileId);
                documentInfo.FileContent = (byte[])cache[documentFileId];
            }

            // Also true when FileContent was already set before the call, in which case nothing is
            // fetched, and when a cached entry held null.
            if (documentInfo.FileContent == null)
            {
                log.Info("Downloading DocumentFileId " + documentFileId);
                using (var restClient = connectionFactory.GetDmsClient())
                {
                    RestRequest restRequest = new RestRequest($"document-files/{documentFileId}");
                    // Asks for the raw file bytes, which are read from RawBytes below.
                    restRequest.AddHeader("Accept","application/octet-stream");
                    
                    log.Debug("Downloading " + restClient.BuildUri(restRequest)?.ToString());
                    var response = restClient.Execute(restRequest);
                    
                    // validate that the request was successful
                    TorderelResponseValidator.Validate(response);

                    // Nothing here writes the downloaded bytes back into the cache, so repeated
                    // calls for an uncached id download again.
                    documentInfo.FileContent = response.RawBytes;
                }
            }

            // if there is no content, not only is this a waste of time,
            // but this can cause problems with PDFs in other systems
            if (documentInfo.FileContent == null ||
                documentInfo.FileContent.Length == 0)
            {
                log.Warn("File content not found for DocumentFileId " + documentFileId);
                throw new TorderelDocumentException(TorderelDocumentException.TorderelDocumentExceptionReason.NO_DATA,
                    ErrorContext.TORDEREL_DMS_NO_DATA);
            }

            // Log the downloaded file and time taken
            log.Info($"Downloaded " + documentInfo.FileContent.Length + " bytes in " + stopWatch.Elapsed.TotalSeconds +
                     " seconds");
        }
    }
}
