/*
 * Fetches one document's metadata from the Torderel REST API, maps the JSON fields onto a new
 * DocumentInfo, and works out address support through domainsService. Checked-out or read-only
 * documents are turned away with an exception instead of being returned.
 */
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.TelbeLia;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Linq;
using System.Security.Cryptography;
using DE.Zalritec.Torderel.Configuration;
using Update;
using TorderelConnectorService.Torderel;
using DE.Zalritec.Torderel.CommonLib;
using static DE.Zalritec.Torderel.CommonLib.Tools;

namespace TorderelConnectorService
{
    public partial class DocumentApi
    {
        #region Methods

        #region Private Methods

        /// <summary>
        /// Loads one document's metadata and rejects it if it is checked out or read-only. A
        /// rejected document throws TorderelDocumentException with ErrorContext.IGNORE.
        /// </summary>
        private DocumentInfo GetBaseDocumentInfo(string torderelDocumentId, RestClient apiClient)
        {
            // The path is relative, so apiClient's base URL decides which server is queried.
            RestRequest docRequest = new RestRequest($"documents/{torderelDocumentId}");

            log.Info($"Loading Torderel Document {torderelDocumentId} from torderel/api / {apiClient.BuildUri(docRequest)}");
            var docResponse = apiClient.Execute<object>(docRequest);
            // Validation runs before the body is parsed, so the mapping below only sees content
            // from a response that passed the check.
            TorderelResponseValidator.Validate(docResponse);
            var documentInfo = new DocumentInfo();
            // Parsed as dynamic, so the null-conditional chains below read absent nested objects
            // such as user, domain or order as null rather than throwing.
            dynamic documentData = JsonConvert.DeserializeObject(docResponse.Content);

            documentInfo.Id = documentData?.id;
            documentInfo.UserUid = documentData?.user?.id;
            documentInfo.ClientId = documentData?.correspondence_partner_guid;
            documentInfo.CheckedOut = documentData?.checked_out;
            documentInfo.ReadOnly = documentData?.read_only;
            documentInfo.Description = documentData?.description;
            documentInfo.FileExtension = documentData?.extension;
            // Built from the mapped description and extension, for example "Invoice" and "PDF"
            // give "Invoice.pdf" before SanitizeFilename is applied.
            documentInfo.SelectedFilename = $"{documentInfo.Description}.{documentInfo.FileExtension.ToLowerInvariant()}"
                .SanitizeFilename();
            documentInfo.DomainName = documentData?.domain?.name;
            documentInfo.DomainId = documentData?.domain?.id;
            documentInfo.DmsNumber = documentData?.number;
            documentInfo.OrderId = documentData?.order?.number;
            documentInfo.OrderYear = documentData?.order?.assessment_year;
            documentInfo.OrderYear = documentData?.order?.creation_year;
            // Runs only after every field above is mapped, because both domainsService checks
            // receive the filled documentInfo.
            documentInfo.IsClientAddressesSupported =
                domainsService.ClientAddressesSupported(documentInfo) ||
                domainsService.LawAddressesSupported(documentInfo);
            log.Info("clientId: " + documentInfo.ClientId);

            // Checked-out is tested before read-only, so a document that is both is reported as
            // CHECKED_OUT.
            if (documentInfo.CheckedOut == true)
            {
                log.Warn($"Document {torderelDocumentId} is checked out");
                throw new TorderelDocumentException(TorderelDocumentException.TorderelDocumentExceptionReason.CHECKED_OUT, ErrorContext.IGNORE);
            }

            if (documentInfo.ReadOnly == true)
            {
                log.Warn($"Document {torderelDocumentId} is readonly");
                throw new TorderelDocumentException(TorderelDocumentException.TorderelDocumentExceptionReason.READONLY, ErrorContext.IGNORE);
            }

            // Reached only when neither flag is true.
            return documentInfo;
        }
        #endregion
        #endregion Methods
    }
}
