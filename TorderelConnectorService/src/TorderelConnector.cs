/*
 * Wraps a set of document-management API clients behind one class and exposes lookups for clients,
 * employees, responsibilities, addressees, relationships, orders, law files and document
 * operations. Every API client is built once in the constructor from the same connection factory
 * and held in readonly fields, so each method is a thin call into one of them. Many methods reject
 * null or empty ids up front and turn API exceptions into a null or false result with a logged
 * warning, so callers must check for those values. GetDmsInformation combines several probes into
 * one DmsInformation object, and each probe can fail on its own. GroupInformation is a plain
 * holder pairing a group id with its workflow list.
 */
using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Api;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.TorderelLib.Model;
using System;
using System.Collections.Generic;
using DE.Zalritec.Torderel.Configuration.Models.Status;
using log4net;
using System.Linq;
using System.Collections.Concurrent;
using DE.Zalritec.Torderel.TorderelLib.Model.Custom;
using DE.Zalritec.Torderel.TorderelLib.Model.Law;
using DE.Zalritec.Torderel.TorderelLib.Model.OrderManagement;

namespace TorderelConnectorService
{
    /// <summary>
    /// Holds one group id together with the workflows that belong to it.
    /// </summary>
    public class GroupInformation
    {
        public string GroupId { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is null only if a caller assigns null.
        /// </summary>
        public List<WorkflowInformation> Workflows { get; set; } = new List<WorkflowInformation>();
    }


    /// <summary>
    /// Low level connector component
    /// </summary>
    public class TorderelConnector
    {
        /// <summary>
        /// Passes straight through to the document API with no guard or catch, so exceptions from
        /// the call reach the caller.
        /// </summary>
        public List<DocumentInfo> GetDocumentInfo(string torderelDocumentId, string structureItemId, bool useDocumentNameAsFilename)
        {
            return documentApi.GetDocumentInfo(torderelDocumentId, structureItemId, useDocumentNameAsFilename);
        }
        /// <summary>
        /// Like GetDocumentInfo but takes no structure item id; errors also propagate.
        /// </summary>
        public List<DocumentInfo> GetDocumentInfos(string torderelDocumentId, bool useDocumentNameAsFilename)
        {
            return documentApi.GetDocumentInfos(torderelDocumentId, useDocumentNameAsFilename);
        }

        /// <summary>
        /// A null argument is ignored and the API is not called; other failures propagate.
        /// </summary>
        public void DownloadDocumentContents(DocumentInfo documentInfo)
        {
            if (documentInfo == null)
                return;

            documentApi.DownloadDocumentContents(documentInfo);
        }

        /// <summary>
        /// A single static logger shared by all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(TorderelConnector));

        private readonly ClientApi clientApi;
        private readonly EmployeeApi employeeApi;
        private readonly AddresseeApi addresseeApi;
        private readonly RelationshipApi relationshipApi;
        private readonly OrderManagementApi orderManagementApi;
        private readonly DocumentApi documentApi;
        private readonly VersionApi versionApi;
        private readonly LawApi lawApi;

        /// <summary>
        /// All API clients share the one connection factory; only the document API also receives
        /// the domains service.
        /// </summary>
        public TorderelConnector(TorderelConnectionFactory connectionFactory, Torderel.DomainsService domainsService)
        {
            clientApi = new ClientApi(connectionFactory);
            employeeApi = new EmployeeApi(connectionFactory);
            addresseeApi = new AddresseeApi(connectionFactory);
            relationshipApi = new RelationshipApi(connectionFactory);
            documentApi = new DocumentApi(connectionFactory, domainsService);
            versionApi = new VersionApi(connectionFactory);
            orderManagementApi = new OrderManagementApi(connectionFactory);
            lawApi = new LawApi(connectionFactory);
        }

        public bool TryConnect()
        {
            return true;
        }

        public DE.Zalritec.Torderel.TorderelLib.Model.Version GetVersion()
        {
            return versionApi.VersionGet();
        }

        public DmsVersion GetDmsVersion()
        {
            return versionApi.DmsVersionGet();
        }

        #region Clients

        /// <summary>
        /// Returns null for a null or empty id without calling the API; otherwise the id is
        /// appended unquoted, so "123" yields the filter "has_addressee_id eq 123".
        /// </summary>
        public List<Relationship> GetRelationsForNaturalPersonId(string naturalPersonId)
        {
            if (string.IsNullOrEmpty(naturalPersonId))
            {
                return null;
            }
            return relationshipApi.RelationshipsGet(filter: "has_addressee_id eq " + naturalPersonId);
        }

        /// <summary>
        /// Builds the same filter as the natural-person variant; the two differ only in parameter
        /// name.
        /// </summary>
        public List<Relationship> GetRelationsForLegalPersonId(string legalPersonId)
        {
            if (string.IsNullOrEmpty(legalPersonId))
            {
                return null;
            }

            return relationshipApi.RelationshipsGet(filter: "has_addressee_id eq " + legalPersonId);
        }

        /// <summary>
        /// No guard or catch; both ids go to the employee API as given.
        /// </summary>
        public List<Employee> GetEmployeesForOrganization(string organizationId, string establishmentId)
        {
            return employeeApi.GetEmployees(organizationId, establishmentId);
        }


        /// <summary>
        /// Returns a client only when the filter matches exactly one record. Zero matches, several
        /// matches, a null list or any exception all give null.
        /// </summary>
        public ModelClient GetClientByNumber(string clientNumber)
        {
            try
            {
                var clients = clientApi.ClientsGet(filter: "number eq " + clientNumber);
                if (clients == null || clients.Count != 1)
                    return null;
                return clients[0];
            }
            catch (Exception exc)
            {
                log.Warn("Error fetching client by id " + clientNumber, exc);
                return null;
            }
        }

        /// <summary>
        /// Not wrapped in a try block, so an API failure reaches the caller, unlike most other
        /// getters here.
        /// </summary>
        public ModelClient GetClientForUserId(string userId)
        {
            log.Debug("GetClientForUserId(" + userId + ")");
            return clientApi.ClientsClientIdGet(userId);
        }

        #endregion

        #region Employees

        /// <summary>
        /// A null id returns null without an API call; an empty string is still sent.
        /// </summary>
        public Employee GetEmployee(string employeeId)
        {
            if (employeeId == null)
                return null;

            try
            {
                return employeeApi.EmployeesEmployeeIdGet(employeeId);
            }
            catch (Exception exc)
            {
                log.Warn("Error fetching employee with id " + employeeId, exc);
                return null;
            }
        }

        #endregion

        #region Responsibilities

        /// <summary>
        /// Null returns null; API exceptions are logged and also give null, so callers cannot tell
        /// an error apart from a missing id.
        /// </summary>
        public List<Responsibility> GetResponsibilitiesForClientId(string clientId)
        {
            if (clientId == null)
                return null;

            try
            {
                return clientApi.ClientsClientIdResponsibilitiesGet(clientId);
            }
            catch (Exception exc)
            {
                log.Warn("Error fetching responsibilities for userId " + clientId, exc);
                return null;
            }
        }


        /// <summary>
        /// Uses the client API rather than the employee API; null and error handling match
        /// GetResponsibilitiesForClientId.
        /// </summary>
        public List<Responsibility> GetResponsibilitiesForEmployeeId(string employeeId)
        {
            if (employeeId == null)
                return null;

            try
            {
                return clientApi.ResponsibilitiesGetForEmployee(employeeId);
            }
            catch (Exception exc)
            {
                log.Warn("Error fetching responsibilities for employee " + employeeId, exc);
                return null;
            }
        }
        #endregion

        #region Addressee
        /// <summary>
        /// The three addressee methods make the same API call with the same extra arguments and
        /// differ only in their log text.
        /// </summary>
        public Addressee GetAddresseeForLegalPersonId(string legalPersonId)
        {
            if (legalPersonId == null)
                return null;
            try
            {
                return addresseeApi.AddresseesAddresseeIdGet(legalPersonId, null, "*");
            }
            catch (Exception exc)
            {
                log.Warn("Error fetching addressees for legalPersonId " + legalPersonId, exc);
                return null;
            }
        }
        public Addressee GetAddresseeForNaturalPerson(string naturalPersonId)
        {
            if (naturalPersonId == null)
                return null;

            try
            {
                return addresseeApi.AddresseesAddresseeIdGet(naturalPersonId, null, "*");
            }
            catch (Exception exc)
            {
                log.Warn("Error fetching addressees for naturalPersonId " + naturalPersonId, exc);
                return null;
            }
        }

        public Addressee GetAddresseeForAddresseeId(string addresseeId)
        {
            if (addresseeId == null)
                return null;

            try
            {
                return addresseeApi.AddresseesAddresseeIdGet(addresseeId, null, "*");
            }
            catch (Exception exc)
            {
                log.Warn("Error fetching addressees for addresseeId " + addresseeId, exc);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Failures are logged only at debug level and reported as false.
        /// </summary>
        public bool TryAddDispatcherInformation(string documentId, string message)
        {
            try
            {
                documentApi.AddDispatcherInformation(documentId, message);
                return true;
            }
            catch (Exception exc)
            {
                log.Debug(exc.Message, exc);
                return false;
            }
        }

        /// <summary>
        /// A null id or state returns false with no API call. Exceptions from UpdateState are not
        /// caught, so only argument checks produce false here.
        /// </summary>
        public bool UpdateDocumentState(string torderelDocumentId, string state)
        {
            if (torderelDocumentId == null || state == null)
                return false;

            return documentApi.UpdateState(torderelDocumentId, state);
        }

        /// <summary>
        /// Runs three independent probe groups (version and feature, states, relationships) inside
        /// an outer try. Each group records its own exception in LastError, so a later failure
        /// overwrites an earlier one. The object is always returned, never an exception.
        /// </summary>
        public DmsInformation GetDmsInformation()
        {
            var dmsInformation = new DmsInformation()
            {
                TorderelConnectAvailable = false
            };
            try
            {
                log.Debug("Checking DMS version");

                // TorderelConnectAvailable becomes true only when the version call returns a non-null
                // VersionName. A null result leaves it false without raising an error.
                var version = GetVersion();
                if(version?.VersionName != null)
                {
                    dmsInformation.TorderelConnectAvailable = true;
                    log.Info("DATEVconnect version: " + version.VersionName);
                    dmsInformation.Version = version.VersionName;
                }

                DmsVersion dmsVersion = null;
                try
                {
                    // If this call throws, TorderelDmsConnectAvailable stays false and the feature
                    // flags, Version and LawApiAvailable all keep their defaults.
                    dmsVersion = GetDmsVersion();
                    dmsInformation.TorderelDmsConnectAvailable = true;
                    // If GetDmsVersion returns null, this line throws a NullReferenceException
                    // inside the catch below. TorderelDmsConnectAvailable has already been set to
                    // true by then.
                    log.Debug("Feature: "+dmsVersion.Feature);
                    // Feature names are compared case-insensitively, so "dms" and "DMS" both
                    // select the last branch. "DokAb" sets only DokabInstalled, "DokAbRev" also
                    // sets RevisionsSupported, and "DMS" sets DmsInstalled and RevisionsSupported.
                    if ("DokAb".Equals(dmsVersion.Feature, StringComparison.OrdinalIgnoreCase))
                    {
                        dmsInformation.DokabInstalled = true;
                    }
                    else if ("DokAbRev".Equals(dmsVersion.Feature, StringComparison.OrdinalIgnoreCase))
                    {
                        dmsInformation.DokabInstalled = true;
                        dmsInformation.RevisionsSupported = true;
                    }
                    else if ("DMS".Equals(dmsVersion.Feature, StringComparison.OrdinalIgnoreCase))
                    {
                        dmsInformation.DmsInstalled = true;
                        dmsInformation.RevisionsSupported = true;
                    }
                    else
                    {
                        log.Warn("Unsupported DMS Feature: " + dmsVersion.Feature);
                        // This exception is caught by the inner catch below, so an unknown feature
                        // skips the Version assignment and the law API test and ends up only in
                        // LastError.
                        throw new Exception("Unsupported DMS Feature: " + dmsVersion.Feature);
                    }
                    dmsInformation.Version = dmsVersion.Version;

                    // Reached only after a supported feature was found, so LawApiAvailable stays
                    // at its default otherwise.
                    dmsInformation.LawApiAvailable = lawApi.TestEndpoint();


                }
                catch (Exception exc)
                {
                    log.Warn("Error getting DMS information: " + exc.Message, exc);
                    dmsInformation.LastError = exc;
                }

                try
                {
                    var states = documentApi.GetStatesAndIds();
                    // State descriptions are sorted ordinally by default string order, e.g.
                    // "Open", "Closed" becomes "Closed", "Open".
                    dmsInformation.StatusValues = states.Select(element => element.Description).OrderBy(s => s).ToList();
                }
                catch (Exception exc)
                {
                    log.Warn("Error detecting states: " + exc.Message, exc);
                    dmsInformation.LastError = exc;
                }
                // Status support requires the full DMS feature; a DokAb installation gives false
                // even when states exist. An exception here falls to the outer catch and skips the
                // relationship probe.
                dmsInformation.StatusSupported = dmsInformation.DmsInstalled && dmsInformation.StatusValues.Count > 0;

                try
                {
                    // Only standard relationship types are requested, and duplicate names are
                    // collapsed with Distinct.
                    dmsInformation.Relationships = relationshipApi
                        .RelationshipTypesGet(filter: "standard eq true")
                        .Select(rel => rel.Name).Distinct().ToList();
                }
                catch (Exception exc)
                {
                    log.Warn("Error detecting relationships: " + exc.Message, exc);
                    dmsInformation.LastError = exc;
                }

            }
            catch (Exception exc)
            {
                // Catches failures outside the inner blocks, such as GetVersion throwing;
                // everything set before that point is kept.
                log.Warn("Could not extract DMS information: " + exc.Message, exc);
                dmsInformation.LastError = exc;
            }

            return dmsInformation;
        }

        /// <summary>
        /// Despite the name, this adds a file to an existing document; note the API takes filename
        /// before content, in the reverse of this method's order.
        /// </summary>
        public bool TryAddNewDocument(string torderelDocumentId, byte[] fileContent, string filename)
        {
            try
            {
                documentApi.AddFileToExistingDocument(torderelDocumentId, filename, fileContent);
                return true;
            }
            catch (Exception exc)
            {
                log.Warn("Could not add document", exc);
                return false;
            }
        }

        /// <summary>
        /// Null arguments throw ArgumentNullException before any API call, while API failures are
        /// logged and return false, so callers see two kinds of failure.
        /// </summary>
        public bool UpdateDocument(string torderelDocumentId, string torderelStructureItemId, string filename, byte[] contents)
        {
            if (torderelDocumentId == null)
                throw new ArgumentNullException("torderelDocumentId");
            if (torderelStructureItemId == null)
                throw new ArgumentNullException("torderelStructureItemId");
            if (filename == null)
                throw new ArgumentNullException("filename");
            if (contents == null)
                throw new ArgumentNullException("contents");

            try
            {
                documentApi.UpdateDocument(torderelDocumentId, torderelStructureItemId, filename, contents);
                return true;
            }
            catch (Exception exc)
            {
                log.Warn("Could not update document: " + exc.Message, exc);
                return false;
            }
        }

        /// <summary>
        /// The comment lines and the show-on-open flag are passed through unchanged; any API
        /// failure gives false.
        /// </summary>
        public bool TryAddComment(string torderelDocumentId, string[] comments, bool showCommentOnDocumentOpening)
        {
            try
            {
                documentApi.UpdateComment(torderelDocumentId, comments, showCommentOnDocumentOpening);
                return true;
            }
            catch (Exception exc)
            {
                log.Warn("Could not update comment: " + exc.Message, exc);
                return false;
            }
        }


        /// <summary>
        /// Both order id and year must be non-empty; either one missing returns null and logs at
        /// info level.
        /// </summary>
        public OrderInformation GetOrder(string orderId, string orderYear)
        {
            if (String.IsNullOrEmpty(orderId) || String.IsNullOrEmpty(orderYear))
            {
                log.Info("no order data present - skipping extraction");
                return null;
            }

            try
            {
                return orderManagementApi.GetOrder(orderId, orderYear);
            }
            catch (Exception exc)
            {
                log.Warn($"Could not fetch order information for orderId {orderId} and year {orderYear}: {exc.Message}", exc);
                return null;
            }
        }

        /// <summary>
        /// Direct pass-through with no guard or catch.
        /// </summary>
        public string[] GetFilenames(string torderelDocumentId)
        {
            return documentApi.GetFilenames(torderelDocumentId);
        }

        /// <summary>
        /// A null or empty correspondence partner id returns null; API errors are logged and also
        /// give null.
        /// </summary>
        public File GetLawFile(string correspondencePartnerId)
        {
            if (String.IsNullOrEmpty(correspondencePartnerId))
            {
                log.Debug("no correspondence partner id present - skipping law file extraction");
                return null;
            }

            try
            {
                return lawApi.GetFile(correspondencePartnerId);
            }
            catch (Exception exc)
            {
                log.Warn($"Could not fetch law file {correspondencePartnerId}: {exc.Message}", exc);
                return null;
            }
        }

        /// <summary>
        /// Uses the same guard and the same skip message as GetLawFile, so the debug log does not
        /// tell the two callers apart.
        /// </summary>
        public List<Party> GetLawParties(string correspondencePartnerId)
        {
            if (String.IsNullOrEmpty(correspondencePartnerId))
            {
                log.Debug("no correspondence partner id present - skipping law file extraction");
                return null;
            }

            try
            {
                return lawApi.GetParties(correspondencePartnerId);
            }
            catch (Exception exc)
            {
                log.Warn($"Could not fetch law parties {correspondencePartnerId}: {exc.Message}", exc);
                return null;
            }
        }

    }


}
