/*
 * Wraps version 2 of the signing service's REST API for the connector. Each public method builds
 * one RestSharp request and runs it on the rest client from the login service's connection
 * factory. The response is checked with LorreTixApiv2ErrorHelper.Validate, except after one early
 * return for an unknown token, and the JSON body is then mapped to connector types. StartWorkflow
 * turns WorkflowData into a create intent through ToWorkflowIntent, which calls
 * GetSignatureSettings for each addressee and AddTags for the main document, while StartSignature
 * posts an intent for a single document; both then open the returned token page through
 * Process.Start. The other methods read status, documents, audit reports, signature options and
 * comments for a workflow id, or post dismiss, cancel and reminder actions, and the only state
 * they share is the LoginService given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using TorderelConnectorService.Model;

using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.TelbeLia.APIv2;
using DE.Zalritec.Torderel.TelbeLia.Api_v20;
using DE.Zalritec.Torderel.TelbeLia.Api_v20.Models;
using DE.Zalritec.Torderel.TelbeLia.Signature;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PdfLib.data;

using RestSharp;

namespace TorderelConnectorService
{
    public class LorreTixService
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger ( typeof ( LorreTixService ));

        /// <summary>
        /// Source of every connection; each request reaches the rest client through it, so it must
        /// hold a connection factory before any method here is called.
        /// </summary>
        private readonly LoginService loginService;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Re-read on every access, so a factory replaced in the login service is picked up; with a
        /// null login service or factory, the first GetRestClient call throws
        /// NullReferenceException.
        /// </summary>
        private LorreTixConnectionFactoryV2 connectionFactoryV2 => this.loginService?.ConnectionFactoryV2;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Stores the login service without checking it; nothing is sent until a method is called.
        /// </summary>
        public LorreTixService ( LoginService loginService )
        {
            this.loginService = loginService;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Resolves a group token to its workflows. Returns null when the service reports no
        /// workflow for the token or the body has no Id; otherwise returns a GroupInformation whose
        /// GroupId is the document folder id and whose Workflows hold one entry per workflow info,
        /// or a single entry built from the top-level Id when there are no infos.
        /// </summary>
        public GroupInformation GetGroupInformationForToken ( string groupToken )
        {
            log.Debug ( "GetWorkflowIdForToken(" + groupToken + ")" );

            var groupInfo = new GroupInformation ();

            var request = new RestRequest ( $"workflows/token/{groupToken}" );
            var response = connectionFactoryV2.GetRestClient ().Execute ( request );

            // The error is parsed before Validate so that the one context code meaning no workflow
            // for this token ends in null instead of reaching the generic error handling below.
            var apiError = LorreTixApiv2ErrorHelper.TryParse ( response );

            if ( apiError?.Context == "ID00008" )
            {
                log.Info ( $"No workflow for token {groupToken} available" );
                return null;
            }

            LorreTixApiv2ErrorHelper.Validate ( response );

            var workflow = JsonConvert.DeserializeObject<com.lorretix.apiv2.Models.DocumentFolder.WorkflowInfoResponse> ( response.Content );

            // A null Id is treated like a missing workflow; an Id of zero passes here and is
            // handled in the no-infos branch.
            if ( workflow is null || workflow.Id == null )
            {
                return null;
            }

            // The null-conditional ToString leaves GroupId null when the response carries no
            // folder id.
            groupInfo.GroupId = workflow.DocumentFolderId?.ToString ();

            // Example: a body with Id 42 and an empty info list yields one entry with WorkflowId
            // "42" and no Status, while Id 0 with no infos yields a GroupInformation with an empty
            // Workflows list rather than null.
            if ( workflow.WorkflowInfos == null || workflow.WorkflowInfos.Count == 0 )
            {
                log.Debug ( "no workflow-infos found assuming a non group workflow" );
                if ( workflow != null && workflow.Id != 0 )
                {
                    var groupworkflowInfo = new WorkflowInformation ();
                    log.Debug ( "workflowinfo.Id = " + workflow.Id );
                    groupworkflowInfo.WorkflowId = Convert.ToString ( workflow.Id );
                    groupInfo.Workflows.Add ( groupworkflowInfo );
                }
                else
                {
                    log.Debug ( "No workflow information found" );
                }
            }
            else
            {
                log.Debug ( $"Found {workflow.WorkflowInfos.Count} workflow-infos" );
                // Each info keeps its own id, status and customer identifier, in response order;
                // the top-level Id is not added in this branch.
                foreach ( var workflowinfo in workflow.WorkflowInfos )
                {
                    var groupworkflowInfo = new WorkflowInformation ()
                    {
                        WorkflowId         = workflowinfo.Id,
                        Status             = workflowinfo.Status,
                        CustomerIdentifier = workflowinfo.CustomerIdentifier,
                    };

                    groupInfo.Workflows.Add ( groupworkflowInfo );
                }
            }

            return groupInfo;
        }

        /// <summary>
        /// Fetches the current document of a workflow and decodes its contentBase64 field. A
        /// missing field makes Convert.FromBase64String throw ArgumentNullException, malformed text
        /// throws FormatException, and a body that is not a JSON object makes JObject.Parse throw.
        /// </summary>
        public byte[] DownloadDocument ( string workflowId )
        {
            log.Debug ( "DownloadDocument(" + workflowId + ")" );
            // Relative resources resolve against the base URL of the client from the connection
            // factory.
            var request = new RestRequest ( "/workflows/{workflowId}/documents/current" );
            request.AddUrlSegment ( "workflowId", workflowId );
            // BuildUri only produces the full URI for the debug log; the request itself is sent on
            // the next line.
            log.Debug ( connectionFactoryV2.GetRestClient ().BuildUri ( request ) );
            var response = connectionFactoryV2.GetRestClient ().Execute ( request );
            LorreTixApiv2ErrorHelper.Validate ( response );

            return Convert.FromBase64String ( JObject.Parse ( response.Content ).Value<string> ( "contentBase64" ) );
        }

        /// <summary>
        /// Same steps as DownloadDocument, but it reads the audit log, whose bytes are in
        /// documentContentBase64 instead.
        /// </summary>
        public byte[] DownloadReport ( string workflowId )
        {
            log.Debug ( "DownloadReport(" + workflowId + ")" );
            var request = new RestRequest ( "/workflows/{workflowId}/logs/audit" );
            request.AddUrlSegment ( "workflowId", workflowId );
            log.Debug ( connectionFactoryV2.GetRestClient ().BuildUri ( request ) );
            var response = connectionFactoryV2.GetRestClient ().Execute ( request );
            LorreTixApiv2ErrorHelper.Validate ( response );

            return Convert.FromBase64String ( JObject.Parse ( response.Content ).Value<string> ( "documentContentBase64" ) );
        }

        /// <summary>
        /// Returns the workflow's status as a WorkflowState, or null when the status text matches
        /// no member.
        /// </summary>
        public WorkflowState? GetWorkflowInformation ( string workflowId )
        {
            log.Debug ( $"GetWorkflowInformation({workflowId})" );
            var request = new RestRequest ( "workflows/{workflowId}/status" );
            request.AddUrlSegment ( "workflowId", workflowId );
            log.Debug ( connectionFactoryV2.GetRestClient ().BuildUri ( request ) );
            var response = connectionFactoryV2.GetRestClient ().Execute ( request );
            LorreTixApiv2ErrorHelper.Validate ( response );
            var status = JObject.Parse ( response.Content ).SelectToken ( "status" ).Value<string> ();
            log.Debug ( $"Found state {status}" );

            // Matching ignores letter case, so text equal to a member name in any casing succeeds.
            // Enum.TryParse also accepts numeric text, and any other unmatched text returns null
            // instead of throwing.
            if ( Enum.TryParse ( status, ignoreCase: true, out WorkflowState workflowState ) )
            {
                return workflowState;
            }
            return null;
        }

        /// <summary>
        /// Creates a workflow from the connector's data and opens its page in the browser; settings
        /// only supplies the landing page URL for OnCreatedSettings.
        /// </summary>
        public com.lorretix.apiv2.Models.PostIntentResponse StartWorkflow ( WorkflowData workflowData, SettingsModel settings )
        {
            log.Debug ( $"StartWorkflow(WorkflowData workflowData" );
            try
            {
                var workflowCreation = ToWorkflowIntent ( workflowData );

                // Set here after ToWorkflowIntent, which only receives the workflow data and has
                // no access to settings.
                workflowCreation.OnCreatedSettings = new com.lorretix.apiv2.Models.DocumentFolder.OnCreatedSettings ()
                {
                    Url = settings.LandingPageWorkflowCreation,
                };

                var request = new RestRequest ( $"intents/workflow", Method.Post );
                string intent = workflowCreation.ToJson ();
                // The serialized intent contains every document as Base64, so it is only written
                // to the log when debug logging is on.
                if ( log.IsDebugEnabled )
                {
                    log.Debug ( intent );
                }
                // The intent is already JSON text and is passed to AddJsonBody as the request
                // body.
                request.AddJsonBody ( intent );
                var response = connectionFactoryV2.GetRestClient ().Execute ( request );
                LorreTixApiv2ErrorHelper.Validate ( response );

                var returned = JsonConvert.DeserializeObject<com.lorretix.apiv2.Models.PostIntentResponse> ( response.Content );

                // The token from the intent response forms the browser URL and also stays in the
                // returned object for the caller.
                string token = returned.Token;
                string browserUrl = $@"{connectionFactoryV2.AppUrl}/token/{token}";

                log.Info ( "Starting browser with url " + browserUrl );
                // The page is opened before the response is returned, so a failure in
                // Process.Start reaches the catch below even though the intent was already created
                // on the server.
                Process.Start ( browserUrl );

                return returned;
            }
            catch ( Exception ex )
            {
                // Rethrows to the caller without logging, unlike StartSignature.
                throw ex;
            }
        }

        /// <summary>
        /// Maps WorkflowData to a create intent with fixed originator and sealing settings, one
        /// recipient group per selected addressee, the first non-attachment document as the only
        /// workflow document, the selected attachments and optional tags.
        /// </summary>
        private com.lorretix.apiv2.Models.WorkflowIntent ToWorkflowIntent ( WorkflowData workflowData )
        {
            log.Debug ( "ToWorkflowIntent(WorkflowData workflowData)" );
            var workflowSettings = workflowData.WorkflowSettings;

            // Fixed values are an advanced e-seal after finishing with no visual seal and an
            // originator signing with an advanced signature; delegation, notification, sending to
            // all participants and the metadata rule come from WorkflowSettings.
            var workflowCreation = new com.lorretix.apiv2.Models.WorkflowCreateIntent ()
            {
                ESealAfterFinishSetting         = com.lorretix.apiv2.Models.ESealType.AdvancedESeal,
                ESealAfterFinishVisualSignature = null,
                IsDelegable                     = workflowSettings.IsDelegable,
                NotifyAll                       = workflowSettings.NotifyAll,
                SendSignedDocumentToAllParticipants = workflowSettings.SendSignedDocumentToAllParticipants,

                Originator = new com.lorretix.apiv2.Models.Originator ()
                {
                    OriginatorSettings = new com.lorretix.apiv2.Models.OriginatorSignatureSettings ()
                    {
                        Infrastructure = com.lorretix.apiv2.Models.InfrastructureType.LorreTix,
                        SignatureType  = com.lorretix.apiv2.Models.OriginatorSignatureType.Advanced,
                    },
                },
                RecipientGroups = new List<com.lorretix.apiv2.Models.RecipientGroup> (),

                MetadataSignatureRule = workflowSettings.MetadataEmbedRule
            };

            // Each addressee becomes a separate group, so three addressees give three groups of
            // one recipient each, in the order of SelectedAddressees.
            foreach ( AddresseeModel addressee in workflowData.SelectedAddressees )
            {
                var recipientGroup = new com.lorretix.apiv2.Models.RecipientGroup ( new List<com.lorretix.apiv2.Models.Recipient> (), 0 );
                workflowCreation.RecipientGroups.Add ( recipientGroup );

                // The group was added to the intent before it is filled; because it is a
                // reference, it still receives the recipient appended at the end of this loop.
                recipientGroup.Recipients = new List<com.lorretix.apiv2.Models.Recipient> ();
                recipientGroup.MinSignCount = 1;

                string phoneExtension = null; // NOT SUPPORTED IN API2!
                string emailaddress = addressee.SelectedMailAddress;
                // Throws for any signature option GetSignatureSettings does not handle, which
                // aborts building the whole intent.
                com.lorretix.apiv2.Models.RecipientSignatureSettings signatureSettings = GetSignatureSettings ( addressee.SelectedSignatureOption );

                // Every recipient is created with the de-DE language and no phone extension, and
                // the last argument is passed as null.
                var recipient = new com.lorretix.apiv2.Models.Recipient ( emailaddress, addressee.FirstName, addressee.Surname, addressee.SelectedPhoneNumber,
                                                             "de-DE", phoneExtension, signatureSettings, null );

                // placeholder support
                if ( !string.IsNullOrWhiteSpace ( addressee.SelectedPlaceholder ) )
                {
                    // Placeholders are looked up only in the first non-attachment document; First
                    // throws InvalidOperationException when every selected document is an
                    // attachment.
                    var documentInfoViewModel = workflowData.SelectedDocuments.Where ( di => !di.DocumentInfo.IsAttachment ).First ();
                    if ( !documentInfoViewModel.Placeholders.ContainsKey ( addressee.SelectedPlaceholder ) )
                    {
                        log.Warn ( $"Placeholder '{addressee.SelectedPlaceholder}' not found in data - ignoring" );
                    }
                    else
                    {
                        // One placeholder can occur several times, and each occurrence becomes its
                        // own preset signature field for this recipient.
                        var textPositions = documentInfoViewModel.Placeholders[addressee.SelectedPlaceholder];
                        if ( recipient.PresetPositions == null )
                        {
                            recipient.PresetPositions = new List<com.lorretix.apiv2.Models.VisualSignaturePosition> ();
                        }

                        foreach ( var textPosition in textPositions )
                        {
                            // The casts truncate toward zero, so a text box at X 72.9 and Y 100.4
                            // with size 150.6 by 40.2 becomes Left 72, Top 100, Width 150 and
                            // Height 40; the page is copied unchanged.
                            var visualSignaturePosition = new com.lorretix.apiv2.Models.VisualSignaturePosition ()
                            {
                                Width   = (int) textPosition.PositionAndSize.Width,
                                Height  = (int) textPosition.PositionAndSize.Height,
                                Left    = (int) textPosition.PositionAndSize.X,
                                Top     = (int) textPosition.PositionAndSize.Y,
                                TargetPage = textPosition.Page,
                            };
                            recipient.PresetPositions.Add ( visualSignaturePosition );
                        }
                    }
                }

                recipientGroup.Recipients.Add ( recipient );
            }

            workflowCreation.WorkflowDocuments = new List<com.lorretix.apiv2.Models.Document> ();
            // Only this one document is sent as the workflow document, even when more
            // non-attachment documents are selected, and this First call also throws when none
            // exists.
            var documentInfo = workflowData.SelectedDocuments.Where ( di => !di.DocumentInfo.IsAttachment ).First ();
            log.Info ( $"1 document, {documentInfo.DocumentInfo.FileContent.Count ()} bytes" );
            // The display name joins file name and extension with a dot, so "Contract" and "pdf"
            // give "Contract.pdf".
            var document = new com.lorretix.apiv2.Models.Document ()
            {
                DisplayName = $"{documentInfo.DocumentInfo.SelectedFilename}.{documentInfo.DocumentInfo.FileExtension}",
                Base64Content = Convert.ToBase64String ( documentInfo.DocumentInfo.FileContent ),
            };
            workflowCreation.WorkflowDocuments.Add ( document );

            workflowCreation.Attachments = new List<com.lorretix.apiv2.Models.Document> ();
            // Attachments come from SelectedAttachments, and entries there without the
            // IsAttachment flag are left out.
            var attachmentDocuments = workflowData.SelectedAttachments.Where ( di => di.DocumentInfo.IsAttachment ).ToList ();
            foreach ( var attachment in attachmentDocuments )
            {
                log.Info ( $"Attachment: {attachment.DocumentInfo.FileContent.Count ()} bytes" );
                var attachmentDoc = new com.lorretix.apiv2.Models.Document ()
                {
                    DisplayName = $"{attachment.DocumentInfo.SelectedFilename}.{attachment.DocumentInfo.FileExtension}",
                    Base64Content = Convert.ToBase64String ( attachment.DocumentInfo.FileContent ),
                };
                workflowCreation.Attachments.Add ( attachmentDoc );
            }

            // Tags are taken from the same document that was sent as the workflow document.
            AddTags ( workflowData, documentInfo, workflowCreation );

            // The create intent is wrapped in a WorkflowIntent, whose ToJson output is what
            // StartWorkflow posts.
            return new com.lorretix.apiv2.Models.WorkflowIntent
            {
                CreateIntent = workflowCreation
            };
        }

        /// <summary>
        /// Adds up to two private tags to the intent: the trimmed DMS number prefixed with
        /// "dokumentennummer: ", and the trimmed client description. Each is added only when its
        /// setting is on and the value is not empty after trimming.
        /// </summary>
        private static void AddTags ( WorkflowData workflowData, DocumentInfoViewModel doc, com.lorretix.apiv2.Models.WorkflowCreateIntent wf )
        {
            var tags = new List<string> ();

            if ( workflowData.WorkflowSettings.AddWorkflowTagForDocId )
            {
                // The null-conditional access makes a missing DocumentInfo or DmsNumber count as
                // empty, so no tag is built for it.
                if ( string.IsNullOrEmpty ( doc.DocumentInfo?.DmsNumber?.Trim () ) == false )
                {
                    tags.Add ( "dokumentennummer: " + doc.DocumentInfo.DmsNumber.Trim () );
                }
            }

            if ( workflowData.WorkflowSettings.AddWorkflowTagForClient )
            {
                if ( string.IsNullOrEmpty ( doc.ClientDescription?.Trim () ) == false )
                {
                    tags.Add ( doc.ClientDescription.Trim () );
                }
            }

            // wf.tags is assigned only when at least one tag exists; with none, the intent's tags
            // are left as they were.
            if ( tags.Count > 0 )
            {
                wf.tags = new List<com.lorretix.apiv2.Models.DocumentFolder.WorkflowTag> ();

                foreach ( var tag in tags )
                {
                    var trimmedTag = tag.Trim ();

                    // ignore empty tags
                    if ( trimmedTag.Length < 1 )
                    {
                        continue;
                    }

                    // cut to max length of 190 chars
                    if ( trimmedTag.Length > 190 )
                    {
                        // Example: a 250-character client description keeps only its first 190
                        // characters.
                        trimmedTag = trimmedTag.Substring ( 0, 190 );
                    }

                    // Every tag is sent with the Private tag type.
                    wf.tags.Add ( new com.lorretix.apiv2.Models.DocumentFolder.WorkflowTag ()
                    {
                        type = com.lorretix.apiv2.Models.DocumentFolder.WorkflowTagType.Private,
                        Name = trimmedTag,
                    } );
                }
            }
        }

        /// <summary>
        /// This maps the connector's signature option to the service's recipient settings. The
        /// defaults set here apply unless a case overrides them: regular authentication, login
        /// required, and the LorreTix infrastructure.
        /// </summary>
        internal com.lorretix.apiv2.Models.RecipientSignatureSettings GetSignatureSettings ( SignatureOption selectedSignatureOption )
        {
            log.Debug ( $"GetSignatureSettings({selectedSignatureOption})" );
            // SignatureType is not set in these defaults; each case below sets it and the default
            // case throws, so every returned object has one.
            var settings = new com.lorretix.apiv2.Models.RecipientSignatureSettings
            {
                Authentication = com.lorretix.apiv2.Models.AuthenticationType.None,
                FillPdfForm = false,
                LoginRequired = true,
                Infrastructure = com.lorretix.apiv2.Models.InfrastructureType.LorreTix
            };

            switch ( selectedSignatureOption )
            {
                case SignatureOption.Confirmation:
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Simple;
                    break;

                case SignatureOption.AdvancedSignature:
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Advanced;
                    break;

                // Differs from AdvancedSignature only in requiring mobile TAN authentication.
                case SignatureOption.AdvancedSignatureMobileTan:
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Advanced;
                    settings.Authentication = com.lorretix.apiv2.Models.AuthenticationType.MobileTan;
                    break;

                case SignatureOption.AdvancedSignatureNoAuth:
                    // The options without login are for signers without an account, so
                    // LoginRequired is turned off. They differ only in authentication or signature type.
                    settings.LoginRequired = false;
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Advanced;
                    break;

                case SignatureOption.AdvancedSignatureMobileTanNoAuth:
                    settings.LoginRequired = false;
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Advanced;
                    settings.Authentication = com.lorretix.apiv2.Models.AuthenticationType.MobileTan;
                    break;

                // Information sets its own signature type and, like the two no-login cases above,
                // turns LoginRequired off.
                case SignatureOption.Information:
                    settings.LoginRequired = false;
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Information;
                    break;

                // These three cases keep login required and authentication None, and only switch
                // the infrastructure and signature type.
                case SignatureOption.AdvancedSignatureSignMe:
                    settings.Infrastructure = com.lorretix.apiv2.Models.InfrastructureType.SignMe;
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Advanced;
                    break;

                case SignatureOption.QualifiedSignatureSignMe:
                    settings.Infrastructure = com.lorretix.apiv2.Models.InfrastructureType.SignMe;
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Qualified;
                    break;

                case SignatureOption.QualifiedSignatureSwisscom:
                    settings.Infrastructure = com.lorretix.apiv2.Models.InfrastructureType.Swisscom;
                    settings.SignatureType = com.lorretix.apiv2.Models.SignatureType.Qualified;
                    break;

                default:
                    // Any enum value not listed, including a number cast to SignatureOption,
                    // throws a plain Exception that names the option.
                    throw new Exception ( "Unsupported option: " + selectedSignatureOption.ToString () );
            }

            return settings;
        }

        /// <summary>
        /// Posts a signature intent for a single document, with visual signature fields only when
        /// positions are given, and then opens the returned token page in the same way as
        /// StartWorkflow.
        /// </summary>
        public com.lorretix.apiv2.Models.PostIntentResponse StartSignature ( WorkflowData workflowData, DocumentInfo doc, List<TextPosition> signaturePositions = null, bool? includeMetaInfo = null )
        {
            log.Debug ( "PostIntentResponse StartSignature(WorkflowData workflowData)" );
            try
            {
                var request = new RestRequest ( $"intents/dss", Method.Post );
                // The completion settings show a button whose URL uses a custom URI scheme; this
                // string is not interpolated, so the double-brace placeholders are sent as literal
                // text.
                var dssIntent = new com.lorretix.apiv2.Models.DssIntent
                {
                    DocumentContentBase64 = Convert.ToBase64String ( doc.FileContent ),
                    DocumentName          = doc.DisplayedFilename,

                    OnCompletedSettings = new com.lorretix.apiv2.Models.OnCompletedSettings
                    {
                        ButtonText = new com.lorretix.apiv2.Models.Translations ( "Dokument an TORDEREL übergeben" ),

                        // based on provisioning setting of uri scheme: <sString name="UriScheme">fp-sign-agent</sString>
                        Url               = "fp-sign-agent:update?workflowId={{workflow_id}}&tenantId={{tenant_id}}&tokenId={{token_id}}",
                        OnButtonClickedText = new com.lorretix.apiv2.Models.Translations { DefaultText = "Vielen Dank! Sie können diese Seite jetzt schließen."},
                    },
                };

                // A null or empty list leaves VisualSignature unset and includeMetaInfo unused;
                // otherwise includeMetaInfo is passed through as given, null included.
                if ( signaturePositions != null && signaturePositions.Any () )
                {
                    log.Debug ( $"adding {signaturePositions.Count} signature positions" );
                    dssIntent.VisualSignature = new com.lorretix.apiv2.Models.VisualSignature () {IncludeMetaInfo = includeMetaInfo};
                    dssIntent.VisualSignature.Positions = new List<com.lorretix.apiv2.Models.VisualSignaturePosition> ();
                    foreach ( var textposition in signaturePositions )
                    {
                        // Coordinates are truncated to whole numbers in the same way as the preset
                        // positions in ToWorkflowIntent.
                        var position = new com.lorretix.apiv2.Models.VisualSignaturePosition
                        {
                            Width   = (int) textposition.PositionAndSize.Width,
                            Height  = (int) textposition.PositionAndSize.Height,
                            Left    = (int) textposition.PositionAndSize.X,
                            Top     = (int) textposition.PositionAndSize.Y,
                            TargetPage = textposition.Page,
                        };
                        dssIntent.VisualSignature.Positions.Add ( position );
                    }
                }

                // Serialized with the model's ToJson and sent as a ready JSON body, as in
                // StartWorkflow.
                var intent = dssIntent.ToJson ();
                request.AddJsonBody ( intent );
                var response = connectionFactoryV2.GetRestClient ().Execute ( request );
                LorreTixApiv2ErrorHelper.Validate ( response );

                var deserialized = JsonConvert.DeserializeObject<com.lorretix.apiv2.Models.PostIntentResponse> ( response.Content );

                var token = deserialized.Token;
                var browserUrl = $"{connectionFactoryV2.AppUrl}/token/{token}";

                log.Info ( $"Starting browser with url {browserUrl}" );
                Process.Start ( browserUrl );

                return deserialized;
            }
            catch ( Exception ex )
            {
                // Any failure, including one from Process.Start, is logged as a warning and then
                // rethrown to the caller.
                log.Warn ( ex );
                throw ex;
            }
        }

        /// <summary>
        /// Dismiss resolves against the base URL of the rest client, like the other workflow calls.
        /// </summary>
        public void DeleteWorkflow ( string workflowId )
        {
            log.Debug ( "DeleteWorkflow(" + workflowId + ")" );
            // Only the dismiss action is posted, with no body; Validate decides whether the call
            // failed.
            var request = new RestRequest ( "workflows/{workflowId}/dismiss", Method.Post );
            request.AddUrlSegment ( "workflowId", workflowId );
            var response = connectionFactoryV2.GetRestClient ().Execute ( request );

            LorreTixApiv2ErrorHelper.Validate ( response );
        }

        public void CancelWorkflow ( string workflowId )
        {
            log.Debug ( $"CancelWorkflow({workflowId})" );
            var request = new RestRequest ( "workflows/{workflowId}/cancel", Method.Post );
            // An empty JSON object is sent as the body, unlike DeleteWorkflow, which sends none.
            request.AddBody ( new { }, "application/json" );
            request.AddUrlSegment ( "workflowId", workflowId );
            log.Debug ( connectionFactoryV2.GetRestClient ().BuildUri ( request ) );
            var response = connectionFactoryV2.GetRestClient ().Execute ( request );
            LorreTixApiv2ErrorHelper.Validate ( response );
        }

        public void RemindWorkflow ( string workflowId )
        {
            log.Debug ( $"RemindWorkflow({workflowId})" );
            // Same shape as CancelWorkflow but for the reminder action; the leading slash resolves
            // against the client's base URL, as in DownloadDocument.
            var request = new RestRequest ( "/workflows/{workflowId}/reminder", Method.Post );
            request.AddBody ( new { }, "application/json" );
            request.AddUrlSegment ( "workflowId", workflowId );
            log.Debug ( connectionFactoryV2.GetRestClient ().BuildUri ( request ) );
            var response = connectionFactoryV2.GetRestClient ().Execute ( request );
            LorreTixApiv2ErrorHelper.Validate ( response );
        }

        /// <summary>
        /// Lists the ids of the signature settings the service offers for one email address acting
        /// as a signer rather than as the originator.
        /// </summary>
        public int[] GetAvailableSignatureOptionIds ( string userEMailAddress, bool externalMobilePresent )
        {
            log.Debug ( $"GetAvailableSignatureOptionIds({userEMailAddress})" );
            // The stopwatch only times the request for the debug line logged at the end.
            var stopWatch = Stopwatch.StartNew ();
            var restClient = connectionFactoryV2.GetRestClient ();

            var request = new RestRequest ( "signature-settings" );

            request.AddQueryParameter ( "asWorkflowOriginator", "false" );
            request.AddQueryParameter ( "email", userEMailAddress );
            // bool.ToString yields "True" or "False", so the query carries includeMobile=True or
            // includeMobile=False.
            request.AddQueryParameter ( "includeMobile", externalMobilePresent.ToString () );

            var response = restClient.Execute ( request );
            LorreTixApiv2ErrorHelper.Validate ( response );

            // Only each item's Id is kept, in response order; an empty list gives an empty array.
            int[] availableSignatureOptions = response
                                              .Deserialize<IEnumerable<SignatureSettingItem>> ()
                                              .Select ( sigSet => sigSet.Id )
                                              .ToArray ();
            log.Debug ( $"Signature option fetching for {userEMailAddress} took {stopWatch.Elapsed.TotalMilliseconds} ms" );
            return availableSignatureOptions;
        }

        /// <summary>
        /// Collects the reasons given on the workflow's jobs as comments. Jobs without a reason are
        /// skipped, and a body without an items array gives an empty list.
        /// </summary>
        public IEnumerable<WorkflowComment> GetComments ( string workflowId )
        {
            log.Debug ( $"GetComments({workflowId})" );
            var comments = new List<WorkflowComment> ();

            var request = new RestRequest ( "workflows/{workflowId}/jobs", Method.Get );
            request.AddUrlSegment ( "workflowId", workflowId );
            log.Debug ( connectionFactoryV2.GetRestClient ().BuildUri ( request ) );
            var response = connectionFactoryV2.GetRestClient ().Execute ( request );
            LorreTixApiv2ErrorHelper.Validate ( response );

            var document = JObject.Parse ( response.Content );
            if ( document["items"] is JArray jArray )
            {
                foreach ( var item in jArray )
                {
                    var created = item.Value<string> ( "dateCreated" );
                    var signed = item.Value<string> ( "dateSigned" );
                    var rejected = item.Value<string> ( "dateRejected" );
                    // SelectToken returns null for a missing path, and the null-conditional Value
                    // keeps each field null instead of throwing.
                    var mailaddress = item.SelectToken ( "owner.email" )?.Value<string> ();
                    var firstName = item.SelectToken ( "owner.user.profile.firstname" )?.Value<string> ();
                    var lastName = item.SelectToken ( "owner.user.profile.lastname" )?.Value<string> ();
                    // workaround
                    if ( string.IsNullOrEmpty ( firstName ) ) firstName = item.SelectToken ( "owner.user.profile.firstName" )?.Value<string> ();
                    // Names are read first from lowercase keys and, when empty, from camelCase
                    // keys, so either spelling in the profile fills the comment.
                    if ( string.IsNullOrEmpty(lastName)) lastName = item.SelectToken ( "owner.user.profile.lastName" )?.Value<string> ();
                    var reason = item.SelectToken ( "reason" )?.Value<string> ();

                    if ( string.IsNullOrEmpty ( reason ) == false )
                    {
                        // Timestamp takes dateSigned and falls back to dateRejected, both as raw
                        // text; a job with a reason but neither date still yields a comment, with
                        // a null Timestamp.
                        var comment = new WorkflowComment
                                      {
                                          Timestamp   = signed ?? rejected,
                                          Comment     = reason,
                                          FirstName   = firstName,
                                          LastName    = lastName,
                                          Mailaddress = mailaddress
                                      };

                        comments.Add ( comment );
                    }
                }
            }

            return comments;
        }

        #endregion Methods
    }
}
