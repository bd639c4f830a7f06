using System;
using System.Collections.Generic;
using System.Linq;
using com.lorretix.apiv2.Models.DocumentFolder;
using TorderelConnectorService.Model;
using System.Text.Json;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using DE.Zalritec.Torderel.TelbeLia.APIv2;
using RestSharp;
using SignaturePosition = com.lorretix.apiv2.Models.DocumentFolder.SignaturePosition;
using log4net;

namespace TorderelConnectorService
{
    public class LorreTixDocFolderService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LorreTixService));
        readonly LoginService loginService;

        /// <summary>
        /// Read through the login service on every access, so a factory replaced there later is
        /// picked up here.
        /// </summary>
        private LorreTixConnectionFactoryV2 ConnectionFactory { get => loginService.ConnectionFactoryV2; }

        public LorreTixDocFolderService(LoginService loginService)
        {
            this.loginService = loginService;
        }

        /// <summary>
        /// Posts the folder built from workflowData and settings, checks the reply, and returns the
        /// deserialized intent response after opening the browser at AppUrl/token/{token}; an app
        /// URL A and token T give A/token/T.
        /// </summary>
        public DocumentFolderIntentResponse StartWorkflow(WorkflowData workflowData, SettingsModel settings)
        {
            log.Debug($"StartWorkflow(WorkflowData workflowData)");
            DocumentFolder documentFolder = ToDocumentFolder(workflowData, settings);
            using (RestClient client = ConnectionFactory.GetRestClient())
            {
                RestRequest request = new("intents/document-folder", Method.Post);
                request.AddJsonBody(documentFolder);
                // Serializing the whole folder, document contents included, is skipped unless
                // debug logging is on.
                if (log.IsDebugEnabled)
                {
                    log.Debug(System.Text.Json.JsonSerializer.Serialize(documentFolder));
                }
                var response = client.Execute<object>(request);
                // The reply is checked first; only after this is the body read as an intent
                // response.
                LorreTixApiv2ErrorHelper.Validate(response);

                // Deserialized with System.Text.Json from the raw content, not from the typed
                // result of Execute.
                var result = JsonSerializer.Deserialize<DocumentFolderIntentResponse>(response.Content);
                string token = result.Token;
                string redirectUrl = $"{ConnectionFactory.AppUrl}/token/{token}";

                log.Info($"Starting browser with url {redirectUrl}");
                System.Diagnostics.Process.Start(redirectUrl);
                return result;
            }
        }

        /// <summary>
        /// The folder takes SelectedFilename when set, else the file name of the first selected
        /// document, whether or not that entry is an attachment; the landing page after creation
        /// comes from settings.
        /// </summary>
        private DocumentFolder ToDocumentFolder(WorkflowData workflowData, SettingsModel settings)
        {
            log.Debug($"ToDocumentFolder(WorkflowData workflowData)");

            return new DocumentFolder()
            {
                Workflows = ToWorkflows(workflowData),
                Name = workflowData.SelectedFilename ?? workflowData.SelectedDocuments[0].DocumentInfo.SelectedFilename,
                OnCreatedSettings = new()
                {
                    Url = settings.LandingPageWorkflowCreation
                }
            };
        }

        /// <summary>
        /// Returns one workflow per selected document whose IsAttachment is false, in selection
        /// order; attachment entries in SelectedDocuments are skipped here and appended afterwards
        /// to the first workflow's attachment list.
        /// </summary>
        internal List<Workflow>? ToWorkflows(WorkflowData workflowData)
        {
            List<Workflow>? workflows = new();

            // GetAttachments always returns a list, possibly empty, so the null check below
            // succeeds for the first workflow built and that workflow receives this list.
            List<Attachment> attachments = GetAttachments(workflowData);

            for (int documentIndex = 0; documentIndex < workflowData.SelectedDocuments.Count; documentIndex++) // 0. Dokument wird in Workflow verpackt
            {
                DocumentInfoViewModel document = workflowData.SelectedDocuments[documentIndex];
                if (document.DocumentInfo.IsAttachment)
                {
                    continue;
                }
                log.Debug("Adding document " + document.DocumentInfo.SelectedFilename);

                Workflow workflow = new()
                {
                    CustomerIdentifier = document.DocumentInfo.LorreTixCustomerIdentifier
                };

                if (attachments != null)
                {
                    workflow.Attachments = attachments;
                    attachments = null;     // attachments nur 1x
                }
                log.Info("Adding document with " + document.DocumentInfo.FileContent.Count().ToString() + " bytes");
                // The file name is SelectedFilename, a dot and FileExtension, so contract and pdf
                // give contract.pdf.
                workflow.WorkflowDocuments.Add(new WorkflowDocument() { Content = document.DocumentInfo.FileContent, FileName = document.DocumentInfo.SelectedFilename + '.' + document.DocumentInfo.FileExtension });

                // No e-seal after finishing; the remaining flags are copied unchanged from the
                // user's workflow settings.
                workflow.ESealAfterFinishSetting = ESealType.None;
                workflow.ESealAfterFinishVisualSignature = null;
                workflow.IsDelegable = workflowData.WorkflowSettings.IsDelegable;
                workflow.NotifyAll = workflowData.WorkflowSettings.NotifyAll;
                workflow.SendSignedDocumentToAllParticipants = workflowData.WorkflowSettings.SendSignedDocumentToAllParticipants;
                workflow.MetadataSignatureRule = workflowData.WorkflowSettings.MetadataEmbedRule;

                workflow.Originator = new Originator()      // Ein Unterzeichnungsauftrag (Workflow) kann nur von einem Originator kommen
                {
                    EMail = workflowData.UserMailAddress,
                    OriginatorSettings = new OriginatorSettings { Infrastructure = InfrastructureType.LorreTix, SignatureType = OriginatorSignatureType.Simple, Authentication = OriginatorAuthenticationType.None }
                };
                
                // Recipients are rebuilt per document, so every workflow gets the same addressees
                // but with signature positions taken from that document's own placeholders.
                workflow.RecipientGroups = ToRecipientGroups(workflowData, document);

                AddTags(workflowData, document, workflow);

                workflows.Add(workflow);
            }

            log.Debug("Adding attachments");

            // Second pass over SelectedDocuments: each attachment entry is added to
            // workflows[0].Attachments, the same list GetAttachments returned, so attachments from
            // both sources end up on the first workflow.
            foreach (DocumentInfoViewModel attachment in workflowData.SelectedDocuments)
            {
                if (!attachment.DocumentInfo.IsAttachment)
                {
                    continue;
                }
                log.Debug("Adding attachment " + attachment.DocumentInfo.SelectedFilename);
                workflows[0].Attachments.Add(new Attachment()
                {
                    FileName = attachment.DocumentInfo.SelectedFilename + '.' + attachment.DocumentInfo.FileExtension,
                    Content = attachment.DocumentInfo.FileContent
                });
            }

            return workflows;
        }

        /// <summary>
        /// Collects up to two tag texts and, only when at least one exists, replaces wf.tags with a
        /// new list; otherwise wf.tags is left as it was.
        /// </summary>
        private static void AddTags(WorkflowData workflowData, DocumentInfoViewModel doc, Workflow wf)
        {
            List<string> tags = new List<string>();

            if (workflowData.WorkflowSettings.AddWorkflowTagForDocId)
            {
                if (!string.IsNullOrEmpty(doc.DocumentInfo?.DmsNumber?.Trim()))
                {
                    tags.Add("dokumentennummer: " + doc.DocumentInfo.DmsNumber.Trim());
                }
            }

            if (workflowData.WorkflowSettings.AddWorkflowTagForClient)
            {
                // The client tag comes from the first selected document with a non-empty
                // ClientDescription, not necessarily from doc, so every workflow built in one call
                // gets the same client tag.
                string clientDescription = workflowData.SelectedDocuments.Where(di => !string.IsNullOrEmpty(di?.ClientDescription)).Select(di => di.ClientDescription).FirstOrDefault();

                if (!string.IsNullOrEmpty(clientDescription))
                {
                    tags.Add(clientDescription.Trim());
                }
            }

            if (tags.Count > 0)
            {
                wf.tags = new List<WorkflowTag>();
                foreach (var tag in tags)
                {
                    // Texts are trimmed again and dropped when nothing is left, which happens for
                    // a whitespace-only client description.
                    string strippedTag = tag.Trim();

                    if (strippedTag.Length < 1)
                    {
                        continue;
                    }

                    // FP-Sign allows only up to 190 characters
                    if (strippedTag.Length > 190)
                    {
                        // Longer texts keep their first 190 characters, so a 250-character tag
                        // loses its last 60.
                        strippedTag = strippedTag.Substring(0, 190);
                    }

                    wf.tags.Add(new WorkflowTag() { type = WorkflowTagType.Private, Name = strippedTag });
                }
            }
        }

        /// <summary>
        /// Builds attachments from SelectedAttachments, a list separate from SelectedDocuments,
        /// keeping only entries flagged IsAttachment; names follow the same filename.extension form
        /// as documents.
        /// </summary>
        private List<Attachment> GetAttachments(WorkflowData workflowData)
        {
            List<Attachment> attachments = new List<Attachment>();

            var attachmentViewModels = from di in workflowData.SelectedAttachments where di.DocumentInfo.IsAttachment == true select di;

            foreach (var attachmentViewModel in attachmentViewModels)
            {
                log.Debug("Adding attachment " + attachmentViewModel.DocumentInfo.Id + "|" + attachmentViewModel.DocumentInfo.SelectedFilename);
                log.Info("Adding attachment with " + attachmentViewModel.DocumentInfo.FileContent.Count().ToString() + " bytes");
                var attachment = new Attachment
                {
                    Content = attachmentViewModel.DocumentInfo.FileContent,
                    FileName = attachmentViewModel.DocumentInfo.SelectedFilename + '.' + attachmentViewModel.DocumentInfo.FileExtension
                };

                attachments.Add(attachment);
            }

            return attachments;
        }

        /// <summary>
        /// Creates one recipient group per selected addressee, in the order of SelectedAddressees,
        /// each holding a single recipient and needing one signature.
        /// </summary>
        private List<RecipientGroup>? ToRecipientGroups(WorkflowData workflowData, DocumentInfoViewModel doc)
        {
            List<RecipientGroup> recipientGroups = new List<RecipientGroup>();

            foreach (AddresseeModel item in workflowData.SelectedAddressees)
            {
                RecipientGroup recipientGroup = new RecipientGroup();
                recipientGroups.Add(recipientGroup);
                recipientGroup.Recipients = new List<Recipient>();
                recipientGroup.MinSignCount = 1;

                // privateMessage stays null, so no recipient is given a private message.
                string? privateMessage = null;
                string signerMailAddress = item.SelectedMailAddress;

                // An option without a case in GetSignatureSettings throws here, which aborts
                // building the whole folder.
                SignatureSettings signatureSettings = GetSignatureSettings(item.SelectedSignatureOption);

                Recipient recipient = new()
                {
                    EMail = signerMailAddress,
                    FirstName = item.FirstName,
                    LastName = item.Surname,
                    PhoneNumber = item.SelectedPhoneNumber,
                    OriginCulture = "de-DE",
                    PrivateMessage = privateMessage,
                    SignatureSettings = signatureSettings
                };

                // A placeholder name missing from this document is only logged; the recipient is
                // still added, without preset positions.
                if (!string.IsNullOrWhiteSpace(item.SelectedPlaceholder))
                {
                    if (doc.Placeholders == null || !doc.Placeholders.ContainsKey(item.SelectedPlaceholder))
                    {
                        log.Info($"Placeholder '{item.SelectedPlaceholder}' not found in document {doc.DocumentInfo.SelectedFilename} - ignoring");
                    }
                    else
                    {
                        // Every occurrence of the placeholder becomes one preset position; the
                        // casts to int truncate, so an X of 72.9 becomes Left 72.
                        foreach (var textPosition in doc.Placeholders[item.SelectedPlaceholder])
                        {
                            SignaturePosition signaturePosition = new()
                            {
                                Width = (int)textPosition.PositionAndSize.Width,
                                Height = (int)textPosition.PositionAndSize.Height,
                                Left = (int)textPosition.PositionAndSize.X,
                                Top = (int)textPosition.PositionAndSize.Y,
                                Page = textPosition.Page
                            };

                            recipient.PresetPositions.Add(signaturePosition);
                        }
                    }
                }

                recipientGroup.Recipients.Add(recipient);
            }

            return recipientGroups;
        }

        /// <summary>
        /// Maps one signature option to request settings by overriding only the fields that option
        /// changes; options that reach the default branch throw.
        /// </summary>
        internal SignatureSettings GetSignatureSettings(SignatureOption selectedSignatureOption)
        {
            log.Debug($"GetSignatureSettings({selectedSignatureOption})");

            // These defaults hold for every option unless a case below overrides them: login
            // required, no extra authentication, LorreTix infrastructure.
            SignatureSettings signatureSettings = new()
            {
                Authentication = AuthenticationType.None,
                FillPdfForm = false,
                LoginRequired = true,
                Infrastructure = InfrastructureType.LorreTix
            };

            switch (selectedSignatureOption)
            {
                case SignatureOption.Confirmation:
                    signatureSettings.SignatureType = SignatureType.Simple;
                    break;

                case SignatureOption.AdvancedSignature:
                    signatureSettings.SignatureType = SignatureType.Advanced;
                    break;

                // This option is sent as an advanced signature with an e-mail PIN and no login; the
                // signature checker tests it as the same option with login.
                case SignatureOption.AdvancedSignatureMobileTanNoAuth:
                    signatureSettings.LoginRequired = false;
                    signatureSettings.SignatureType = SignatureType.Advanced;
                    signatureSettings.Authentication = AuthenticationType.EmailPin;
                    break;

                case SignatureOption.AdvancedSignatureMobileTan:
                    signatureSettings.SignatureType = SignatureType.Advanced;
                    signatureSettings.Authentication = AuthenticationType.EmailPin;
                    break;

                // Information is sent as an electronic paraph signature and needs no login.
                case SignatureOption.Information:
                    signatureSettings.LoginRequired = false;
                    signatureSettings.SignatureType = SignatureType.ElectronicParaphSignature;
                    break;

                case SignatureOption.AdvancedSignatureNoAuth:
                    signatureSettings.LoginRequired = false;
                    signatureSettings.SignatureType = SignatureType.Advanced;
                    break;

                // The remaining cases change only infrastructure and signature level and keep
                // login required.
                case SignatureOption.QualifiedSignatureSignMe:
                    signatureSettings.Infrastructure = InfrastructureType.SignMe;
                    signatureSettings.SignatureType = SignatureType.Qualified;
                    break;

                case SignatureOption.AdvancedSignatureSignMe:
                    signatureSettings.Infrastructure = InfrastructureType.SignMe;
                    signatureSettings.SignatureType = SignatureType.Advanced;
                    break;

                case SignatureOption.QualifiedSignatureSwisscom:
                    signatureSettings.Infrastructure = InfrastructureType.Swisscom;
                    signatureSettings.SignatureType = SignatureType.Qualified;
                    break;

                default:
                    throw new Exception("Unsupported option: " + selectedSignatureOption.ToString());
            }

            return signatureSettings;
        }
    }
}
