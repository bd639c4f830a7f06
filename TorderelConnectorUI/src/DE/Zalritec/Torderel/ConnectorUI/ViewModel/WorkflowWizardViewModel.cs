/*
 * Runs a two-page WPF wizard: the user picks documents loaded from the TORDEREL DMS and then
 * signers, and the selection is handed to FP Sign as one workflow or as a document folder.
 * InitAndLoadDocumentsAsync fills AllTorderelDocumentGroups from the command-line selection.
 * Ticking a document adds it to WorkflowData.SelectedDocuments and starts a background pipeline
 * that downloads, repairs, converts, validates, finds placeholders and loads addressees, with
 * caches per client, order and law key. The Next command on page 1 starts the workflow on a worker
 * thread, stores the returned token, updates the DMS and shuts the application down.
 */
using TorderelAgent.Remote.Client;

using PdfLib.Validation;

using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Models;
using DE.Zalritec.Torderel.CommonUI;
using DE.Zalritec.Torderel.CommonUI.Utils;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.ConnectorUI.Model;
using DE.Zalritec.Torderel.ConnectorUI.Tools;
using DE.Zalritec.Torderel.ConnectorUI.Windows;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Model;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using DE.Zalritec.Torderel.Storage.Models;

using TorderelConnectorService;
using TorderelConnectorService.Torderel;
using TorderelConnectorService.Extensions;
using TorderelConnectorService.Model;

using TorderelConnectorUI;

using Converter;

using log4net;
using log4net.Config;

using PdfLib;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DE.Zalritec.Torderel.ConnectorUI.ViewModel
{
    /// <summary>
    /// Derives from ViewModelBase and calls its OnPropertyChanged for bindings. Several places pass
    /// "" or null, which under the WPF convention means every property changed and forces a full
    /// rebind.
    /// </summary>
    public class WorkflowWizardViewModel : ViewModelBase
    {
        private readonly static ILog log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds one entry per distinct document_id of the command-line selection.
        /// InitAndLoadDocumentsAsync fills it once, on the UI dispatcher, sorted by client display
        /// name. Selection, enabling and AllSelected all work over this collection.
        /// </summary>
        public ObservableCollection<TorderelDocumentInfo> AllTorderelDocumentGroups { get; } = new ObservableCollection<TorderelDocumentInfo>();

        /// <summary>
        /// Keyed by the document's ClientId. A null result from the reader is stored too, so a
        /// client whose lookup returned nothing is not queried again. LoadAddressees reads and
        /// writes it only while holding a lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyList<AddresseeModel>> cacheByClientId = new Dictionary<string, IReadOnlyList<AddresseeModel>>();
        /// <summary>
        /// Keyed by "order" + OrderId + OrderYear. Example: OrderId 17 and OrderYear 23 give
        /// "order1723". Locked on itself like the client cache.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyList<AddresseeModel>> cacheByOrder = new Dictionary<string, IReadOnlyList<AddresseeModel>>();
        /// <summary>
        /// Keyed by "law" + ClientId, so documents of one client share the same law-file
        /// addressees. The entry is filled only when the law feature is licensed and enabled.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyList<AddresseeModel>> cacheByLaw = new Dictionary<string, IReadOnlyList<AddresseeModel>>();
        /// <summary>
        /// A ConcurrentDictionary, because the parallel loaders, the addressee pipeline and
        /// UI-bound header properties all call GetClientDisplayName.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> cacheClientDisplayName = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Page 0 is document selection and page 1 is recipient selection. The two Show methods set
        /// these values, and the Prev/Next command logic switches on them.
        /// </summary>
        private int wizardPageIndex;
        private String workflowStepHeader = "";
        private String workflowStepInformation = "";
        /// <summary>
        /// Shared selection state that the bindings, the pipeline and the workflow start all read.
        /// SelectedDocuments holds the ordered documents, SelectedAttachments the documents moved
        /// to attachments, and Addressees the merged recipient list.
        /// </summary>
        private WorkflowData workflowData;
        /// <summary>
        /// Created in Init from the LorreTixService. DetermineSupportedSignatureOptions uses it to
        /// drop signature levels that an email address may not use.
        /// </summary>
        private LorreTixSignatureChecker signatureChecker;
        /// <summary>
        /// Used only by SaveRemote, when the agent service is enabled and licensed.
        /// </summary>
        private TorderelAgentClient torderelAgentClient;
        /// <summary>
        /// Built once in Init and passed unchanged to every converter in ConvertDocumentIfNeeded.
        /// </summary>
        private ConvertParameters convertParameters;
        /// <summary>
        /// Created in Init from the settings. RepairDocumentIfNeeded calls it for each processed
        /// document before conversion.
        /// </summary>
        private RepairWrapper repairWrapper;
        /// <summary>
        /// Created in Init with TorderelDmsMaxParallelDownloads as both initial and maximum count, so
        /// it limits how many selected documents are processed at the same time.
        /// </summary>
        private SemaphoreSlim downloadSemaphore;

        /// <summary>
        /// Reads App.ServiceData.Settings on every access, so each use sees the object currently
        /// held there.
        /// </summary>
        private SettingsModel settings
        {
            get
            {
                return App.ServiceData.Settings;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the text actually changes, so setting the same header
        /// twice does not rebind.
        /// </summary>
        public string WorkflowStepHeader
        {
            get => workflowStepHeader;
            private set
            {
                if (workflowStepHeader != value)
                {
                    this.workflowStepHeader = value;
                    OnPropertyChanged("WorkflowStepHeader");
                }
            }
        }

        public string WorkflowStepInformation
        {
            get => workflowStepInformation;
            private set
            {
                if (workflowStepInformation != value)
                {
                    this.workflowStepInformation = value;
                    OnPropertyChanged("WorkflowStepInformation");
                }
            }
        }

        /// <summary>
        /// Public setter, but the wizard moves pages through ShowSelectDocumentPage and
        /// ShowSelectRecipientsPage. These also set the matching header texts.
        /// </summary>
        public int WizardPageIndex
        {
            get
            {
                return wizardPageIndex;
            }
            set
            {
                if (wizardPageIndex != value)
                {
                    this.wizardPageIndex = value;
                    OnPropertyChanged("WizardPageIndex");
                }
            }
        }

        /// <summary>
        /// Set in Init. InitAndLoadDocumentsAsync uses it to read the selection items from the
        /// command line.
        /// </summary>
        public CommandlineParser CommandlineParser { get; set; }

        /// <summary>
        /// Set in Init. It is used for document info lookups, client names and the addressee
        /// reader. The workflow start instead uses the connector held in App.ServiceData.
        /// </summary>
        public TorderelConnector TorderelConnector { get; set; }

        public TorderelDataExtractor TorderelDataExtractor { get; set; }

        public WorkflowData WorkflowData
        {
            get { return workflowData; }
            set { workflowData = value; }
        }

        public DomainsService DomainsService { get; set; }

        public License.LicenseService LicenseService { get; set; }

        /// <summary>
        /// A process-wide singleton. Its Loading flag disables the Prev and Next commands, and its
        /// status and error fields drive the progress and error display.
        /// </summary>
        public ProcessingState State { get; } = ProcessingState.Instance;

        /// <summary>
        /// Together with ErrorContext, this holds the text and context of the pipeline stage that
        /// ran last. The steps set them before working and read them back when they wrap a failure
        /// in SelectDocumentException. Both are instance fields, so every document's pipeline
        /// writes to the same pair.
        /// </summary>
        private string ErrorMessage { get; set; } = string.Empty;
        private DE.Zalritec.Torderel.CommonLib.ErrorContext ErrorContext { get; set; } = ErrorContext.UNKNOWN;

        /// <summary>
        /// Caps the Parallel.ForEach that computes signature options for the addressees in
        /// LoadAddressees.
        /// </summary>
        private int degreeOfParallelism = 5;
        /// <summary>
        /// Count 1 of 1, so only one RefreshAvailableAddresses builds the merged list at a time,
        /// even when several pipelines finish together.
        /// </summary>
        private SemaphoreSlim wfdataAddresseesSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only shows page 0. The services and semaphores come later from Init, which must run
        /// before any document is selected.
        /// </summary>
        public WorkflowWizardViewModel()
        {
            log.Info("Wizard started");

            ShowSelectDocumentPage();
        }

        /// <summary>
        /// Must be called before documents are selected or loaded. The semaphore, converter
        /// parameters, repair wrapper and signature checker that the pipeline uses are created
        /// here. The collection hook is attached last, and only when workflowData is not null.
        /// </summary>
        public void Init(
            CommandlineParser commandlineParser,
            TorderelConnector torderelConnector,
            TorderelDataExtractor torderelDataExtractor,
            WorkflowData workflowData,
            DomainsService domainsService,
            TorderelAgentClient torderelAgentClient,
            License.LicenseService licenseService,
            LorreTixService lorreTixService)
        {
            CommandlineParser = commandlineParser;
            TorderelConnector = torderelConnector;
            TorderelDataExtractor = torderelDataExtractor;
            WorkflowData = workflowData;
            DomainsService = domainsService;
            this.torderelAgentClient = torderelAgentClient;
            this.LicenseService = licenseService;
            this.signatureChecker = new LorreTixSignatureChecker(lorreTixService);
            // ConvertFormQuery is the callback a converter can call when ConvertForms is null,
            // meaning the user should decide.
            this.convertParameters = new ConvertParameters()
            {
                ConvertToPdfA = settings.ConvertToPdfA.Value,
                ConvertFormQuery = UserDialogHelper.ConvertFormQuery
            };
            // Any value other than DONT_CREATE or ASK_USER keeps the form fields. Null tells the
            // converter to ask the user through ConvertFormQuery.
            switch (settings.ConvertFormFields.Value)
            {
                default:
                    convertParameters.ConvertForms = true;
                    break;
                case PdfFormConversionBehaviour.DONT_CREATE:
                    convertParameters.ConvertForms = false;
                    break;
                case PdfFormConversionBehaviour.ASK_USER:
                    convertParameters.ConvertForms = null;
                    break;
            }
            this.repairWrapper = new RepairWrapper(settings);

            // Initial and maximum count are the same setting. With a value of 3, three pipelines
            // run and a fourth blocks in Wait until one releases. SemaphoreSlim rejects a maximum
            // count of zero or below with ArgumentOutOfRangeException, so the setting must be at
            // least 1.
            downloadSemaphore = new SemaphoreSlim(settings.TorderelDmsMaxParallelDownloads.Value, settings.TorderelDmsMaxParallelDownloads.Value);
            HookDocumentInfoEvents();
        }

        /// <summary>
        /// Keeps DocumentInfoInProcess current. Each selected view model gets its PropertyChanged
        /// watched, and every change to SelectedDocuments raises the property too.
        /// </summary>
        private void HookDocumentInfoEvents()
        {
            if (WorkflowData == null) return;
            WorkflowData.SelectedDocuments.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (DocumentInfoViewModel newItem in e.NewItems)
                    {
                        // Clear gives no OldItems, so a handler left from before is removed first.
                        newItem.PropertyChanged -= this.DocumentInfo_PropertyChanged;
                        newItem.PropertyChanged += this.DocumentInfo_PropertyChanged;
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (DocumentInfoViewModel oldItem in e.OldItems)
                    {
                        oldItem.PropertyChanged -= this.DocumentInfo_PropertyChanged;
                    }
                }
                // Raised for every collection change, including removals and reorders, because the
                // busy flag depends on which entries are present.
                OnPropertyChanged("DocumentInfoInProcess");
            };
        }

        /// <summary>
        /// Only IsInProcess matters here. Other property changes of a selected document do not
        /// affect the Next command.
        /// </summary>
        private void DocumentInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInProcess")
            {
                OnPropertyChanged("DocumentInfoInProcess");
            }
        }

        // show document selection dialog
        public void ShowSelectDocumentPage()
        {
            log.Info("show SelectDocumentDlg ");
            WorkflowStepHeader = "Bitte wählen Sie die Dokumente aus, die für das Signieren zu einer Dokumentenmappe zusammengefasst werden sollen.";
            WorkflowStepInformation = "Die Informationen zu den Dokumenten werden vom TORDEREL DMS übermittelt und können dort bearbeitet werden.\r\n" +
                "Es können nur Dokumente eines Mandanten zu einer Dokumentenmappe zusammenfasst werden.";

            WizardPageIndex = 0;
        }

        /// <summary>
        /// Page 1. Recipients come from WorkflowData.Addressees, which RefreshAvailableAddresses
        /// keeps up to date.
        /// </summary>
        public void ShowSelectRecipientsPage()
        {
            log.Info("show SelectRecipientDlg ");
            WorkflowStepHeader = "Bitte wählen Sie die Personen aus, die signieren sollen. Details können Sie später beim Aufruf von FP Sign anpassen.";
            WorkflowStepInformation = "Die Informationen werden aus den TORDEREL Stammdaten ermittelt und können dort bearbeitet werden. Personen mit unvollständigen " +
                "Datensätzen (Nachname, Vorname, E-Mail) können nicht als Empfänger ausgewählt werden.\r\n" +
            "Nach der Übergabe an FP Sign können Sie weitere Teilnehmer hinzufügen, Signaturpostitionen bestimmen und Empfänger gruppieren.";

            WizardPageIndex = 1;
        }

        #region Commands

        private CommandHandler<Object> onPrevButton;
        /// <summary>
        /// The command is created lazily on first binding and then reused. The same pattern holds
        /// for all command properties below.
        /// </summary>
        public CommandHandler<Object> OnPrevButton
        {
            get
            {
                if (onPrevButton == null)
                {
                    onPrevButton = new CommandHandler<Object>(x => GoToPreviousStep(x), x => CanGoToPreviousStep(x));
                }

                return onPrevButton;
            }
        }

        private CommandHandler<DocumentInfoViewModel> onSetAttachment;
        public CommandHandler<DocumentInfoViewModel> OnSetAttachment
        {
            get
            {
                if (onSetAttachment == null)
                {
                    onSetAttachment = new CommandHandler<DocumentInfoViewModel>(x => SetAttachment(x), x => CanSetAttachment(x));
                }

                return onSetAttachment;
            }
        }

        private CommandHandler<DocumentInfoViewModel> onUnSetAttachment;
        public CommandHandler<DocumentInfoViewModel> OnUnSetAttachment
        {
            get
            {
                if (onUnSetAttachment == null)
                {
                    onUnSetAttachment = new CommandHandler<DocumentInfoViewModel>(x => UnsetAttachment(x), x => true);
                }

                return onUnSetAttachment;
            }
        }

        /// <summary>
        /// The only backward step is from page 1 to page 0. On page 0 nothing happens.
        /// </summary>
        private void GoToPreviousStep(object obj)
        {
            if (WizardPageIndex == 1)
            {
                ShowSelectDocumentPage();
            }
        }

        /// <summary>
        /// Disabled while State.Loading is set and on page 0. Every other page index allows going
        /// back.
        /// </summary>
        private bool CanGoToPreviousStep(object obj)
        {
            if (State.Loading)
            {
                return false;
            }

            switch (WizardPageIndex)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    return true;
            }
        }

        private CommandHandler<Object> onNextButton;
        public CommandHandler<Object> OnNextButton
        {
            get
            {
                if (onNextButton == null)
                {
                    onNextButton = new CommandHandler<Object>(x => GoToNextStep(x), x => CanGoToNextStep(x));
                }

                return onNextButton;
            }
        }

        private ICommand onExitCommand;
        public ICommand OnExitCommand
        {
            get
            {
                if (onExitCommand == null)
                {
                    onExitCommand = new CommandHandler<Object>(x => ExitApplication(x), x => CanExitApplication(x));
                }

                return onExitCommand;
            }
        }

        /// <summary>
        /// A second selected document is required, so one main document remains after the move.
        /// Fewer than 10 attachments are required, so the count reaches at most 10. Example: 2
        /// documents and 9 attachments allow the move; with 10 attachments the command is disabled.
        /// </summary>
        private bool CanSetAttachment(DocumentInfoViewModel info)
        {
            // hier nur die Limitierung berücksichtigen - das hat keine FP-Grenze, sondern darf sonst einfach nicht passieren
            return (WorkflowData.SelectedDocuments.Count > 1) && (WorkflowData.SelectedAttachments.Count < 10);
        }

        /// <summary>
        /// Moves the entry out of SelectedDocuments, which also unhooks its handler through the
        /// collection hook, and into SelectedAttachments. It then flags the underlying DocumentInfo
        /// as an attachment.
        /// </summary>
        private void SetAttachment(DocumentInfoViewModel info)
        {
            WorkflowData.SelectedDocuments.Remove(info);
            WorkflowData.SelectedAttachments.Add(info);
            info.DocumentInfo.IsAttachment = true;
            OnPropertyChanged("HasTooManyDocuments");
        }

        /// <summary>
        /// The entry is appended at the end of SelectedDocuments, so it does not go back to its
        /// earlier position in the order.
        /// </summary>
        private void UnsetAttachment(DocumentInfoViewModel info)
        {
            WorkflowData.SelectedAttachments.Remove(info);
            WorkflowData.SelectedDocuments.Add(info);
            info.DocumentInfo.IsAttachment = false;
            OnPropertyChanged("HasTooManyDocuments");
        }


        /// <summary>
        /// Shutdown is sent through the dispatcher because the workflow workers call this from a
        /// thread-pool thread.
        /// </summary>
        private void ExitApplication(object obj = null)
        {
            Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
        }

        private bool CanExitApplication(object obj)
        {
            return true;
        }

        /// <summary>
        /// Page 0 advances to the recipient page. Page 1 starts the workflow.
        /// NotifyAllPropertiesChanged runs after both, so the bindings reflect the new step.
        /// </summary>
        private void GoToNextStep(object obj)
        {
            switch (WizardPageIndex)
            {
                case 0:
                    ShowSelectRecipientsPage();
                    break;

                case 1:
                    StartWorkflowAsync();
                    break;
            }

            WorkflowData.NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Blocked while loading. On page 0 it needs at least one selected document, none still
        /// processing, and no more than 10 documents or attachments. Every other page allows Next.
        /// </summary>
        private bool CanGoToNextStep(object obj)
        {
            if (State.Loading) // avoid user-interaction while loading, except exit button
            {
                return false;
            }

            switch (WizardPageIndex)
            {
                case 0: // selectDocument : first Torderel document is selected?
                    if (HasSelectedDocument && !DocumentInfoInProcess && !HasTooManyDocuments)
                    {
                        return true;
                    }
                    return false;

                default:
                    return true;
            }
        }
        #endregion commands

        /// <summary>
        /// Links are flattened first. The entries in SelectedDocuments without IsAttachment are
        /// then counted: two or more start the group workflow, one starts the single-document
        /// workflow. Both starters return as soon as Task.Run has queued the work, so Loading is
        /// cleared right away and the worker reports progress through State.SetStatus.
        /// </summary>
        private void StartWorkflowAsync()
        {
            DocumentInfoTools.FlattenLinks(WorkflowData);

            State.Loading = true;
            try
            {
                // Indexes entry 0, so SelectedDocuments must hold at least one entry. The ?.
                // operators only cover a null entry or a null DocumentInfo.
                var logPrefix = $"[{WorkflowData.SelectedDocuments[0]?.DocumentInfo?.Id}] ";
                var numDocuments = WorkflowData.SelectedDocuments.Where(di => !di.DocumentInfo.IsAttachment).Count();
                if (numDocuments > 1)
                {
                    log.Info(logPrefix + "starting group workflow");
                    StartGroupWorkflowAsync();
                }
                else
                {
                    log.Info(logPrefix + "starting workflow");
                    StartSingleDocumentWorkflowAsync();
                }
            }
            finally
            {
                State.Loading = false;
            }
        }

        /// <summary>
        /// The services are copied into locals before Task.Run, so the worker uses the instances
        /// that were current when it started. It sends the folder to LorreTixDocFolderService,
        /// saves the returned token remotely or locally, and optionally updates the DMS. It then
        /// finishes the status and exits. On any exception the application stays open and shows the
        /// collected message.
        /// </summary>
        private void StartGroupWorkflowAsync()
        {
            string logPrefix = "[" + WorkflowData?.SelectedDocuments[0]?.DocumentInfo?.Id + "] ";
            var workflowData = this.WorkflowData;
            var state = this.State;
            var svc = App.ServiceData.LorreTixDocFolderService;
            var loginService = App.ServiceData.LoginService;
            var documentDao = App.ServiceData.DocumentDao;
            var torderelConnector = App.ServiceData.TorderelConnector;

            log.Info("Data selection done - starting workflow");
            Task.Run(() =>
            {
                // step and errorContext track the current stage for the log. Only step reaches the
                // user message; the reported context comes from the exception itself.
                var step = "Es ist ein Fehler aufgetreten";
                var errorContext = ErrorContext.IGNORE;
                try
                {
                    state.SetStatus("Daten werden an FP Sign übertragen", true, true);

                    step = "Bei der Übergabe der Daten an FP Sign ist ein Fehler aufgetreten";
                    errorContext = ErrorContext.LORRETIX_GENERIC_ERROR;

                    // The step text was set just before this call, so a failure here reports the
                    // handover text together with the exception message.
                    var response = svc.StartWorkflow(workflowData, settings);
                    log.Info(logPrefix + "Received documentToken " + response.Token);

                    log.Debug(logPrefix + "Storing process information");
                    state.SetStatus("Status wird gespeichert");

                    step = "Bei Speichern des Status ist ein Fehler aufgetreten";
                    errorContext = ErrorContext.IGNORE;

                    // When the response has no expiration date, the token expiry is taken as one
                    // hour after this moment.
                    var groupWithDocuments = ToGroupWithDocuments(workflowData, loginService, response.Token, response.ExpirationDate ?? DateTime.Now.AddMinutes(60));

                    // Remote storage needs both the setting and the agent-service license.
                    // Otherwise the group goes to the local DocumentDao.
                    if (settings.AgentServiceEnabled && this.LicenseService.Features.AgentService.IsLicensed)
                    {
                        SaveRemote(logPrefix, groupWithDocuments, settings);
                    }
                    else
                    {
                        SaveLocal(documentDao, logPrefix, groupWithDocuments);
                    }

                    log.Info(logPrefix + "Workflow started successfully");

                    var docState = settings.DmsStatusWorkflowStarted;
                    if (!String.IsNullOrEmpty(docState))
                    {
                        state.SetStatus("Aktualisiere Status im TORDEREL DMS");
                        errorContext = ErrorContext.IGNORE;

                        log.Info(logPrefix + "Setting document state to " + docState);

                        // A failed state update is only logged, and the loop goes on with the next
                        // document. Attachments are skipped.
                        foreach (var docInfoView in workflowData.SelectedDocuments.Where(di => !di.DocumentInfo.IsAttachment).ToArray())
                        {
                            if (!torderelConnector.UpdateDocumentState(docInfoView.DocumentInfo.Id, docState))
                            {
                                log.Warn(logPrefix + "Failed to set document state to " + docState);
                            }
                        }
                        // Distinct ids ensure a document id found in several entries gets one
                        // dispatcher note. These notes are written only inside this block, that
                        // is, only when a DMS status is configured.
                        foreach (var docId in workflowData.SelectedDocuments.Where(di => !di.DocumentInfo.IsAttachment).Select(di => di.DocumentInfo.Id).Distinct().ToArray())
                        {
                            torderelConnector.TryAddDispatcherInformation(docId, string.Format("Gruppenworkflow mit ID {0} ({1})", groupWithDocuments.DocumentGroup.LorreTixGroupId, groupWithDocuments.DocumentGroup.Id));
                        }
                    }

                    // Shutdown is reached only after every earlier step succeeded. The catch below
                    // leaves the window open so the error can be shown.
                    state.SetStatus(loading: false, processingFinished: true);
                    ExitApplication();
                }
                catch (Exception ex)
                {
                    log.Warn("Error starting workflow: " + ex.Message, ex);

                    // Example: a failure while saving gives the saving step text, a line break,
                    // and the exception message.
                    var message = step + "\r\n" + ex.Message;
                    var context = ErrorContext.UNKNOWN;
                    // Only ConnectorBaseException carries its own context. Any other exception is
                    // reported as UNKNOWN.
                    if (ex is ConnectorBaseException cbex)
                    {
                        context = cbex.ErrorContext;
                    }
                    state.SetErrorMessage(message, context, false, null, true);
                    ContextHelper.PopulateCurrentContext(ex);
                }
            });
        }

        /// <summary>
        /// Same sequence as the group variant, with two differences: it uses LorreTixService, and it
        /// adds the dispatcher note to all selected documents, attachments included, whether or not
        /// a DMS status is configured.
        /// </summary>
        private void StartSingleDocumentWorkflowAsync()
        {
            string logPrefix = "[" + WorkflowData?.SelectedDocuments[0]?.DocumentInfo?.Id + "] ";
            var workflowData = this.WorkflowData;
            var state = this.State;
            var svc = App.ServiceData.LorreTixService;
            var loginService = App.ServiceData.LoginService;
            var documentDao = App.ServiceData.DocumentDao;
            var torderelConnector = App.ServiceData.TorderelConnector;

            log.Info("Data selection done - starting workflow");
            Task.Run(() =>
            {
                var step = "Es ist ein Fehler aufgetreten";
                var errorContext = DE.Zalritec.Torderel.CommonLib.ErrorContext.IGNORE;
                try
                {
                    state.SetStatus("Daten werden an FP Sign übertragen", true, true);

                    step = "Bei der Übergabe der Daten an FP Sign ist ein Fehler aufgetreten";
                    errorContext = DE.Zalritec.Torderel.CommonLib.ErrorContext.LORRETIX_GENERIC_ERROR;

                    // The single variant calls LorreTixService, not the folder service.
                    var response = svc.StartWorkflow(workflowData, settings);
                    log.Info(logPrefix + "Received documentToken " + response.Token);

                    log.Debug(logPrefix + "Storing process information");
                    state.SetStatus("Status wird gespeichert");

                    step = "Bei Speichern des Status ist ein Fehler aufgetreten";
                    errorContext = DE.Zalritec.Torderel.CommonLib.ErrorContext.IGNORE;

                    // The token expiry comes straight from TokenExpirationDate, with no one-hour
                    // fallback.
                    var groupWithDocuments = ToGroupWithDocuments(workflowData, loginService, response.Token, response.TokenExpirationDate);

                    if (settings.AgentServiceEnabled && this.LicenseService.Features.AgentService.IsLicensed)
                    {
                        SaveRemote(logPrefix, groupWithDocuments, settings);
                    }
                    else
                    {
                        SaveLocal(documentDao, logPrefix, groupWithDocuments);
                    }

                    log.Info(logPrefix + "Workflow started successfully");

                    var docState = settings.DmsStatusWorkflowStarted;
                    if (!String.IsNullOrEmpty(docState))
                    {
                        state.SetStatus("Aktualisiere Status im TORDEREL DMS");
                        errorContext = DE.Zalritec.Torderel.CommonLib.ErrorContext.IGNORE;

                        log.Info(logPrefix + "Setting document state to " + docState);

                        foreach (var docInfoView in workflowData.SelectedDocuments.Where(di => !di.DocumentInfo.IsAttachment).ToArray())
                        {
                            if (!torderelConnector.UpdateDocumentState(docInfoView.DocumentInfo.Id, docState))
                            {
                                log.Warn(logPrefix + "Failed to set document state to " + docState);
                            }
                        }
                    }

                    // This loop sits outside the status check and covers every selected entry, so
                    // attachments get the note as well.
                    foreach (var docInfoView in workflowData.SelectedDocuments.ToArray())
                    {
                        torderelConnector.TryAddDispatcherInformation(docInfoView.DocumentInfo.Id, string.Format("Workflow gestartet ({0})", groupWithDocuments.DocumentGroup.Id));
                    }

                    state.SetStatus(loading: false, processingFinished: true);
                    ExitApplication();
                }
                catch (Exception ex)
                {
                    log.Warn("Error starting workflow: " + ex.Message, ex);

                    var message = step + "\r\n" + ex.Message;
                    var context = DE.Zalritec.Torderel.CommonLib.ErrorContext.UNKNOWN;
                    if (ex is DE.Zalritec.Torderel.CommonLib.ConnectorBaseException cbex)
                    {
                        context = cbex.ErrorContext;
                    }
                    state.SetErrorMessage(message, context, false, null, true);
                    ContextHelper.PopulateCurrentContext(ex);
                }
            });
        }

        /// <summary>
        /// Builds the storage model that both save paths use. ClientName falls back to an empty
        /// string. The group is marked as a Workflow job under the logged-in account. Only entries
        /// without IsAttachment become Documents, each with its DocumentInformation attached.
        /// </summary>
        private GroupWithDocuments ToGroupWithDocuments(WorkflowData workflowData, DE.Zalritec.Torderel.TorderelConnectorService.LoginService loginService, string token, DateTime expiry)
        {
            GroupWithDocuments group = new GroupWithDocuments();

            group.DocumentGroup = new DocumentGroup()
            {
                ClientName = workflowData.ClientDescription ?? "",
                Created = DateTime.Now,
                LastUpdate = DateTime.Now,
                LorreTixToken = token,
                LorreTixTokenExpiry = expiry,
                JobType = DE.Zalritec.Torderel.Storage.Models.JobType.Workflow,
                LorreTixAccount = loginService.Username,
            };

            foreach (var docInfoView in workflowData.SelectedDocuments.Where(di => !di.DocumentInfo.IsAttachment).ToArray())
            {
                Document document = docInfoView.DocumentInfo.ToDocument();
                document.DocumentInformation = docInfoView.DocumentInfo.ToDocumentInformation();
                group.Documents.Add(document);
            }
            return group;
        }

        /// <summary>
        /// Sends the whole group in one call through the agent client. Any exception goes up to the
        /// worker's catch, which reports it as a saving error.
        /// </summary>
        private void SaveRemote(string logPrefix, GroupWithDocuments groupWithDocuments, SettingsModel settings)
        {
            log.Info("Sending information to central server");
            torderelAgentClient.SaveRemote(groupWithDocuments);
            log.Info("Done");
        }

        /// <summary>
        /// Saves in dependency order: first the group, then each document with its GroupId, then
        /// that document's information with its DocumentId. Any false result throws at once, and
        /// rows written earlier stay stored.
        /// </summary>
        private void SaveLocal(Storage.Dao.DocumentDao documentDao, string logPrefix, GroupWithDocuments groupWithDocuments)
        {
            if (!documentDao.SaveOrUpdate(groupWithDocuments.DocumentGroup))
            {
                log.Warn(logPrefix + "Failed to store document-group information");
                throw new Exception("Das Speichern der Informationen war nicht erfolgreich");
            }

            foreach (var document in groupWithDocuments.Documents)
            {
                // In a group every document should carry an LorreTixTag. A missing tag is only
                // logged, and saving continues.
                if (groupWithDocuments.Documents.Count > 1)
                {
                    if (string.IsNullOrEmpty(document.LorreTixTag))
                    {
                        log.Error("no document identifier present");
                    }
                }
                // Reads the group Id that SaveOrUpdate gave the group above. Id.Value throws
                // InvalidOperationException if the Id is still null.
                document.GroupId = groupWithDocuments.DocumentGroup.Id.Value;
                if (!documentDao.SaveOrUpdate(document))
                {
                    log.Warn(logPrefix + "Failed to store document information");
                    throw new Exception("Das Speichern der Informationen war nicht erfolgreich");
                }

                if (document.DocumentInformation != null)
                {
                    // Uses the document Id set by the SaveOrUpdate just before, so this must run
                    // after the document itself is saved.
                    document.DocumentInformation.DocumentId = document.Id.Value;
                    if (!documentDao.SaveOrUpdate(document.DocumentInformation))
                    {
                        log.Warn(logPrefix + "Failed to store document information");
                        throw new Exception("Das Speichern der Informationen war nicht erfolgreich");
                    }
                }
            }
        }

        /// <summary>
        /// Loads document infos for the command-line selection only once, while the list is still
        /// empty. Parallel downloads are limited by TorderelDmsMaxParallelDownloads. Errors are not
        /// rethrown; they go into State.
        /// </summary>
        public async Task InitAndLoadDocumentsAsync(CancellationToken ct)
        {
            // step and errorContext are set several times in sequence. The catch at the end reads
            // only their last values: the DMS retrieval text with TORDEREL_DMS_NO_DATA.
            string step = "Es ist ein Fehler aufgetreten";
            ErrorContext errorContext = ErrorContext.IGNORE;

            log.Info("Loading document");
            State.SetStatus("Lade Dokumenteninformationen", true);

            log.Debug("Getting document-id from json file");

            step = "Bei der Übergabe der Dokumenten-Informationen ist ein Fehler aufgetreten";
            errorContext = ErrorContext.TORDEREL_DMS_NO_DATA_FROM_JSON;

            State.SetStatus("Dokumenteninformationen werden aus TORDEREL abgerufen");

            step = "Beim Abruf des Dokuments aus TORDEREL DMS ist ein Fehler aufgetreten";
            errorContext = ErrorContext.TORDEREL_DMS_NO_DATA;

            log.Debug("Getting document and metadata");

            // Loading happens only while the collection is empty. A failure adds no groups, so a
            // later call tries again, while a successful load is never repeated.
            if (!AllTorderelDocumentGroups.Any())
            {
                State.Loading = true;

                var exceptions = new ConcurrentQueue<Exception>();
                try
                {
                    // Each selection item from the command line becomes one iteration of the
                    // parallel loop below.
                    var cmdParams = CommandlineParser.ParseCommandlineRequest();

                    var loadedGroups = new List<TorderelDocumentInfo>();

                    var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = settings.TorderelDmsMaxParallelDownloads.Value, CancellationToken = ct };
                    // The loop runs synchronously on the calling thread until every item is done,
                    // despite the async signature. An item with a structure_id is loaded as a
                    // folder through GetDocumentInfo, and one without through GetDocumentInfos. A
                    // failing item is queued so the others still finish. Cancelling ct makes the
                    // loop itself throw, and the generic catch reports that.
                    Parallel.ForEach(cmdParams.selection, parallelOptions, (item) =>
                    {
                        try
                        {
                            int? structureId = item.structure_id;
                            bool isFolder = (structureId != null);
                            log.Info(item.document_id + " => " + item.type);

                            List<DocumentInfo> documentInfo;
                            if (isFolder)
                            {
                                documentInfo = TorderelConnector.GetDocumentInfo(item.document_id, structureId.ToString(), settings.LorreTixSetDocumentNameToFileName.Value);
                            }
                            else
                            {
                                documentInfo = TorderelConnector.GetDocumentInfos(item.document_id, settings.LorreTixSetDocumentNameToFileName.Value);
                            }

                            // loadedGroups is a plain List shared by the workers, so adding to it
                            // needs the lock.
                            lock (loadedGroups)
                            {
                                AddLoadedDocumentsToGroup(item.document_id, documentInfo, loadedGroups);
                            }
                        }
                        catch (Exception e)
                        {
                            log.Debug(e);
                            exceptions.Enqueue(e);
                        }
                    });

                    if (!exceptions.IsEmpty)
                    {
                        // Rethrows only the earliest failure in time, so the user sees one message
                        // even when several items failed.
                        throw exceptions.First();
                    }

                    // Sorting happens before the UI update, so the list appears already ordered by
                    // client display name.
                    loadedGroups = loadedGroups.OrderBy(o => o.ClientDisplayName).ToList();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // DisableProcessing stops the dispatcher from handling other messages
                        // while the whole batch is added.
                        using (Application.Current.Dispatcher.DisableProcessing())
                        {
                            foreach (var item in loadedGroups)
                            {
                                this.AllTorderelDocumentGroups.Add(item);
                            }
                        }
                    });

                    var docCount = loadedGroups.SelectMany(di => di.Documents).Count();
                    // Exactly one document across all groups is selected automatically, so the
                    // user can go on at once.
                    if (docCount == 1)
                    {
                        Thread.Sleep(100);
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            AllTorderelDocumentGroups[0].Documents[0].IsSelected = true;
                        });
                    }

                    State.Loading = false;

                    // Refreshes every binding, because the groups, the selection and the header
                    // texts may all have changed.
                    OnPropertyChanged("");
                }
                catch (TorderelApiException dex)
                {
                    log.Warn(step + ": " + dex.Message, dex);
                    State.Reset();
                    State.ErrorMessage = dex.Message;
                    State.ErrorContext = dex.ErrorContext;
                }
                catch (TorderelDocumentException dex)
                {
                    log.Warn(step + ": " + dex.Message, dex);
                    State.Reset();
                    State.ErrorMessage = dex.Message;
                    State.ErrorContext = dex.ErrorContext;
                }
                catch (Exception dex)
                {
                    log.Warn(step + ": " + dex.Message, dex);
                    State.Reset();
                    // Non-TORDEREL exceptions show only the generic step text, not the exception
                    // message.
                    State.ErrorMessage = step;
                    State.ErrorContext = errorContext;
                }
            }
        }

        /// <summary>
        /// Merges the results of one selection item into the group with the same DocumentId,
        /// creating the group if needed. The description and client name are taken from the first
        /// document, and only when the group is new; an item without documents adds no group.
        /// </summary>
        private void AddLoadedDocumentsToGroup(string documentId, List<DocumentInfo> documentInfos, List<TorderelDocumentInfo> target)
        {
            TorderelDocumentInfo group = target.Where(dg => dg.DocumentId == documentId).FirstOrDefault();
            bool isNewGroup = false;
            if (group == null && documentInfos.Count > 0)
            {
                isNewGroup = true;
                group = new TorderelDocumentInfo()
                {
                    DocumentId = documentId,
                    Documents = new List<DocumentListModel>()
                };
                target.Add(group);
            }
            foreach (var documentInfo in documentInfos)
            {
                var docModel = new DocumentListModel(documentInfo)
                {
                    SelectedChanged = HandleDocumentSelectionChanged
                };
                group.Documents.Add(docModel);
                docModel.ExtDocumentInfo.OnPropertyChanged(null);
            }

            if (isNewGroup)
            {
                group.DocumentDescription = group.Documents[0].DocumentInfo.Description;
                // The client name lookup may call TorderelConnector while the caller still holds
                // the list lock, so a slow lookup delays the other loader threads at their lock.
                group.ClientDisplayName = GetClientDisplayName(group.Documents[0].DocumentInfo.ClientId);
            }
        }

        /// <summary>
        /// Called by each DocumentListModel when its IsSelected changes. It adds or removes the
        /// document and then refreshes the header properties. The final null refresh updates all
        /// other bindings as well.
        /// </summary>
        public void HandleDocumentSelectionChanged(DocumentListModel document)
        {
            if (document.IsSelected)
            {
                SelectDocument(document);
            }
            else
            {
                UnselectDocument(document);
            }

            OnPropertyChanged("HasSelectedDocument");

            OnPropertyChanged("DocumentFolderHeader");
            OnPropertyChanged("DocumentFolderHeaderDescription");

            OnPropertyChanged(null);
        }

        /// <summary>
        /// Example: zero or one selected entry gives the single-document text, and two or more give
        /// the text about order and file names.
        /// </summary>
        public String DocumentFolderHeaderDescription
        {
            get
            {
                if (WorkflowData == null || WorkflowData.SelectedDocuments == null)
                {
                    return String.Empty;
                }

                if (WorkflowData.SelectedDocuments.Count <= 1)
                {
                    return "Bitte wählen Sie hier den Dateinamen des Dokuments aus";
                }
                else
                {
                    return "Bitte wählen Sie hier die Reihenfolge der Dokumente innerhalb der Dokumentenmappe und deren Dateinamen aus";
                }
            }
        }

        /// <summary>
        /// True from two selected entries on, which is the point where the selection counts as a
        /// document folder.
        /// </summary>
        public bool IsDocumentFolder
        {
            get
            {
                if (WorkflowData == null || WorkflowData.SelectedDocuments == null || WorkflowData.SelectedDocuments.Count <= 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool HasSelectedDocument
        {
            get
            {
                if (WorkflowData == null || WorkflowData.SelectedDocuments == null)
                {
                    return false;
                }
                else
                {
                    return WorkflowData.SelectedDocuments.Any();
                }
            }
        }

        /// <summary>
        /// The limit is 10 for each list. Example: 11 documents with 0 attachments gives true and
        /// blocks Next on page 0.
        /// </summary>
        public bool HasTooManyDocuments
        {
            get
            {
                if (WorkflowData == null || WorkflowData.SelectedDocuments == null)
                {
                    return false;
                }
                else
                {
                    var numDocuments = WorkflowData.SelectedDocuments.Count;
                    var numAttachments = WorkflowData.SelectedAttachments.Count;
                    return numDocuments > 10 || numAttachments > 10;
                }
            }
        }

        /// <summary>
        /// True while any selected entry is still in its pipeline. Attachments are not checked,
        /// because only SelectedDocuments is read.
        /// </summary>
        public bool DocumentInfoInProcess
        {
            get
            {
                if (WorkflowData == null || WorkflowData.SelectedDocuments == null)
                {
                    return false;
                }
                else
                {
                    return WorkflowData.SelectedDocuments.Where(x => x.IsInProcess).Any();
                }
            }
        }

        /// <summary>
        /// Counts selected models across all groups and stops as soon as it finds a second one.
        /// Zero or one selected returns true, two or more return false.
        /// </summary>
        private bool IsFirstSelectedDocument()
        {
            var i = 0;
            foreach (var doc in AllTorderelDocumentGroups.SelectMany(gr => gr.Documents))
            {

                if (doc.IsSelected)
                {
                    i++;
                }

                if (i > 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The first group holding the document must be enabled; First throws if no group holds it.
        /// The first selection sets the workflow file name and, through UpdateSelectableState,
        /// locks the wizard to that client. The document is then appended, the addressees are
        /// refreshed, and its pipeline starts.
        /// </summary>
        private void SelectDocument(DocumentListModel document)
        {
            if (!AllTorderelDocumentGroups.Where(dg => dg.Documents.Contains(document)).First().IsEnabled)
            {
                log.Debug("cannot select disabled torderel document");
                return;
            }
            // ExtDocumentInfo is created on first selection and kept afterwards. This lets a
            // reselected document keep its downloaded content and finished-step flags.
            if (document.ExtDocumentInfo == null)
                document.ExtDocumentInfo = new DocumentInfoViewModel(document.DocumentInfo);

            DocumentInfoViewModel selectedDocumentEntry = document.ExtDocumentInfo;

            if (!WorkflowData.SelectedDocuments.Any())
            {
                WorkflowData.SelectedFilename = document.DocumentInfo.SelectedFilename;
                UpdateSelectableState(document);
            }

            WorkflowData.SelectedDocuments.Add(selectedDocumentEntry);
            document.IsSelected = true;

            RefreshAvailableAddresses();

            ProcessDocumentDataAsync(document, selectedDocumentEntry);
        }

        /// <summary>
        /// Removes the entry from both lists. Groups are re-enabled only when SelectedDocuments
        /// becomes empty, so remaining attachments alone do not keep the client restriction.
        /// </summary>
        private void UnselectDocument(DocumentListModel document)
        {
            WorkflowData.SelectedDocuments.Remove(document.ExtDocumentInfo);
            WorkflowData.SelectedAttachments.Remove(document.ExtDocumentInfo);

            if (WorkflowData.SelectedDocuments.Count == 0)
            {
                MakeAllEntriesSelectable();
            }

            RefreshAvailableAddresses();
        }

        /// <summary>
        /// Double-checked cache. A client that is not found is cached as an empty name and never
        /// looked up again. The lock-free read is safe because the cache is a ConcurrentDictionary.
        /// </summary>
        private string GetClientDisplayName(string clientId)
        {
            if (cacheClientDisplayName.ContainsKey(clientId))
            {
                return cacheClientDisplayName[clientId];
            }

            lock (cacheClientDisplayName)
            {
                if (cacheClientDisplayName.ContainsKey(clientId))
                {
                    return cacheClientDisplayName[clientId];
                }

                ModelClient client = TorderelConnector.GetClientForUserId(clientId);
                string displayName = "";
                if (client != null)
                {
                    // Example: a client named Alpha with number 42 gives "Alpha (42)". A client
                    // that is not found gives an empty name, and that is cached too.
                    displayName = client.Name + " (" + client.Number + ")";
                }
                log.Debug("Display name for " + clientId + ": " + displayName);
                cacheClientDisplayName[clientId] = displayName;

                return displayName;
            }
        }

        /// <summary>
        /// Turns every disabled group back on. Enabled groups are left alone.
        /// </summary>
        private void MakeAllEntriesSelectable()
        {
            AllTorderelDocumentGroups.Where(dg => dg.IsEnabled == false).ToList().ForEach(dg =>
            {
                dg.IsEnabled = true;
            });
        }

        /// <summary>
        /// Skipped when multi-client selection is enabled. Otherwise it disables every enabled
        /// group that has no document with the selected document's ClientId. Example: after picking
        /// a client A document, a group with B and C documents is disabled, but a group with A and
        /// B documents stays enabled.
        /// </summary>
        private void UpdateSelectableState(DocumentListModel model)
        {
            if (App.ServiceData.Settings.EnableMultiClientSelection.Value)
            {
                return;
            }

            string searchId = model?.DocumentInfo?.ClientId;

            AllTorderelDocumentGroups.Where(dg => dg.IsEnabled == true) // all selectable groups
                .Where(dg => !dg.Documents.Any(doc => doc.DocumentInfo.ClientId == searchId)) // those which have not matching client
                .ToList() // because collection changes
                .ForEach(dg =>
                {
                    dg.IsEnabled = false;
                });
        }

        /// <summary>
        /// Marks the entry busy at once and shows a waiting status until a semaphore slot is free.
        /// Addressees load in a parallel task while the content steps run in order: download,
        /// repair, convert, validate, placeholders. Each step skips work already done for this
        /// entry. On failure the error goes to the application state and IsInProcess stays true.
        /// </summary>
        private void ProcessDocumentDataAsync(DocumentListModel document, DocumentInfoViewModel selectedDocumentEntry)
        {
            selectedDocumentEntry.IsInProcess = true;
            var procStat = selectedDocumentEntry.AddProcessingStatus("Warten auf Verarbeitung");

            Task.Run(() =>
            {
                // Waits on the worker thread, not the UI thread, so a full semaphore never blocks
                // selection clicks.
                downloadSemaphore.Wait();
                try
                {
                    selectedDocumentEntry.IsInProcess = true;
                    procStat.SetFinished();

                    // load this in parallel!
                    var loadAddresseesTask = Task.Run(() => LoadAddressees(document, selectedDocumentEntry));
                    // Conversion and validation depend on the downloaded content, and the
                    // placeholder step needs the final PDF bytes, so these calls keep this order.
                    DownloadDocumentContent(selectedDocumentEntry);
                    RepairDocumentIfNeeded(selectedDocumentEntry);
                    ConvertDocumentIfNeeded(selectedDocumentEntry);
                    ValidateDocument(selectedDocumentEntry);
                    DetectPlaceholders(selectedDocumentEntry);
                    // GetResult() rethrows an addressee failure itself, not wrapped in an
                    // AggregateException, so the catch below sees its message and context.
                    loadAddresseesTask.GetAwaiter().GetResult();

                    selectedDocumentEntry.IsInProcess = false;
                }
                catch (Exception e)
                {
                    log.Warn(e.Message, e);
                    string message = e.Message;
                    var ec = ErrorContext.UNKNOWN;
                    if (e is ConnectorBaseException cbe)
                    {
                        ec = cbe.ErrorContext;
                    }
                    App.SetProcessingStatesErrorMessage(message, ec);
                    ContextHelper.PopulateCurrentContext(e);
                }
                finally
                {
                    // The slot is released on success and on failure alike, so one failed document
                    // does not shrink the pool.
                    downloadSemaphore.Release();
                }

                // Runs after the release so the Next and Combine commands re-evaluate once this
                // entry is no longer busy.
                RefreshCommandStates();
            });
        }

        private void RepairDocumentIfNeeded(DocumentInfoViewModel document)
        {
            log.Info("Checking if document needs to be repaired");
            repairWrapper.RepairIfNecessary(document.DocumentInfo);
        }

        /// <summary>
        /// InvalidateRequerySuggested makes WPF query CanExecute again on all commands. The ?.
        /// operators make this a no-op once the application or its dispatcher is gone.
        /// </summary>
        private void RefreshCommandStates()
        {
            log.Debug("RefreshCommandStates() || State.Loading: " + State.Loading.ToString() + " | HasSelectedDocument: " + HasSelectedDocument.ToString() + " | !DocumentInfoInProcess " + (!DocumentInfoInProcess).ToString());
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            });
        }

        /// <summary>
        /// Runs only when the entry is not yet converted and local conversion is enabled. The first
        /// converter whose CanConvert accepts the extension is used. Example: with a converter
        /// targeting pdf, a docx entry gets new bytes and the extension "pdf", so ValidateDocument
        /// then checks it as a PDF. A null result keeps the original bytes, yet the entry is still
        /// marked converted.
        /// </summary>
        private void ConvertDocumentIfNeeded(DocumentInfoViewModel documentVM)
        {
            if (!documentVM.IsConverted)
            {
                if (settings.LocalWordConversionEnabled.Value)
                {
                    var procStat = documentVM.AddProcessingStatus("Konvertiere Dokument");
                    try
                    {
                        // Queued to the UI thread, together with a full refresh of the entry's
                        // bindings.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            log.Info("Trying to convert document");
                            ErrorMessage = "Bei der Dokumentenkonvertierung ist Fehler aufgetreten";
                            documentVM.OnPropertyChanged(null);
                        });

                        string ext = documentVM.DocumentInfo.FileExtension;
                        foreach (var converter in App.ServiceData.DocumentConverters)
                        {
                            if (converter.CanConvert(ext))
                            {
                                log.Debug("Converting document with " + converter.GetType().FullName);
                                var converted = converter.Convert(documentVM.DocumentInfo.FileContent, convertParameters);
                                if (converted == null)
                                {
                                    break;
                                }
                                documentVM.DocumentInfo.FileContent = converted;
                                documentVM.DocumentInfo.FileExtension = converter.TargetExtension;
                                break;
                            }
                        }

                        documentVM.IsConverted = true;
                    }
                    catch (Exception ex)
                    {
                        // Wraps any converter failure with the shared ErrorMessage and
                        // ErrorContext.
                        throw new SelectDocumentException(ErrorMessage, ex, ErrorContext);
                    }
                    finally
                    {
                        procStat.SetFinished();
                    }
                }
            }
        }

        /// <summary>
        /// Downloads only when FileContent is still null. Entries already loaded, or combined PDFs,
        /// keep their bytes. A failure appends the exception text to the message on a new line, and
        /// the context comes from a ConnectorBaseException or else from the shared ErrorContext.
        /// </summary>
        private void DownloadDocumentContent(DocumentInfoViewModel documentVM)
        {
            var procStat = documentVM.AddProcessingStatus("Dokument herunterladen");
            try
            {
                log.Info("Downloading document " + documentVM?.DocumentInfo?.DocumentFileId);
                if (documentVM.DocumentInfo.FileContent == null)
                {
                    App.ServiceData.TorderelConnector.DownloadDocumentContents(documentVM.DocumentInfo);
                }
            }
            catch (Exception e)
            {
                ErrorMessage = "Beim Dokumentendownload ist ein Fehler aufgetreten";
                if (!string.IsNullOrEmpty(e.Message))
                {
                    ErrorMessage = ErrorMessage + ": \r\n" + e.Message;
                }

                var ec = ErrorContext;
                if (e is ConnectorBaseException cbe)
                {
                    ec = cbe.ErrorContext;
                }

                throw new SelectDocumentException(ErrorMessage, e, ec);
            }
            finally
            {
                procStat.SetFinished();
            }
        }

        /// <summary>
        /// Runs only with the placeholder license, and only once per entry through
        /// IsPlaceholderDetected. The detector works on a temporary copy. When keywords are to be
        /// removed from the PDF, the changed file is read back as the new content.
        /// </summary>
        private void DetectPlaceholders(DocumentInfoViewModel documentVM)
        {
            if (!LicenseService.Features.Placeholder.IsLicensed)
            {
                log.Info("Placeholder detection not licensed");
                return;
            }

            if (!documentVM.IsPlaceholderDetected)
            {
                var procStat = documentVM.AddProcessingStatus("Platzhaltererkennung");
                try
                {
                    log.Info("Trying to detect coordinates");

                    // A non-PDF returns without setting the flag, so later runs check the
                    // extension again. The finally below still marks the status as finished.
                    if (!"pdf".Equals(documentVM.DocumentInfo.FileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        log.Info("Coordinate detection only available for PDF");
                        return;
                    }

                    if (!LicenseService.Features.Placeholder.IsLicensed)
                    {
                        log.Info("Placeholder detection not licensed");
                        documentVM.IsPlaceholderDetected = true;
                        return;
                    }

                    // The temp file is deleted also when detection throws.
                    var tempFile = Path.GetTempFileName();
                    try
                    {
                        File.WriteAllBytes(tempFile, documentVM.DocumentInfo.FileContent);

                        var pcd = new PdfCoordinateDetector
                        {
                            RemoveText = settings.PlaceholderRemoveKeywordsFromPdf.Value,
                            UseRegex = false,
                            AdjustSizeToField = settings.PlaceholderAdjustPosition.Value
                        };
                        // Width, height, position and the keyword list all come from settings. The
                        // detected placeholders are stored on the entry.
                        documentVM.Placeholders = pcd.Detect(
                            tempFile,
                            settings.PlaceholderDesiredWidth.Value,
                            settings.PlaceholderDesiredHeight.Value,
                            settings.PlaceholderSignaturePosition.Value,
                            settings.PlaceholderKeywords?.ToList());

                        if (settings.PlaceholderRemoveKeywordsFromPdf.Value)
                        {
                            documentVM.DocumentInfo.FileContent = File.ReadAllBytes(tempFile);
                        }
                    }
                    finally
                    {
                        File.Delete(tempFile);
                    }
                    documentVM.IsPlaceholderDetected = true;
                }
                catch (Exception ex)
                {
                    ErrorMessage = "Bei der Platzhaltererkennung ist Fehler aufgetreten";
                    throw new SelectDocumentException(ErrorMessage, ex, ErrorContext);
                }
                finally
                {
                    procStat.SetFinished();
                }
            }
        }
        /// <summary>
        /// Runs once per entry. Missing content is an error. PDFs go through PdfValidator, and any
        /// other file type is marked validated without a check. A validation failure includes the
        /// validator's reason text and uses PDF_VALIDATION_FAILED. Every other failure uses the
        /// generic text and the shared context.
        /// </summary>
        private void ValidateDocument(DocumentInfoViewModel documentVM)
        {
            if (!documentVM.IsValidationFinished)
            {
                var procStat = documentVM.AddProcessingStatus("Prüfe Dokumente");
                try
                {
                    log.Info("validate document");
                    if (documentVM.DocumentInfo.FileContent == null)
                    {
                        throw new Exception("No document data present");
                    }

                    if (string.Equals("pdf", documentVM.DocumentInfo.FileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        ValidatePdf(documentVM.DocumentInfo.FileContent);
                        documentVM.IsValidationFinished = true;
                    }
                    else
                    {
                        documentVM.IsValidationFinished = true;
                    }
                }
                catch (PdfValidator.PdfValidationException ex)
                {
                    ErrorMessage = "Beim Prüfen der Dokumente ist ein Fehler aufgetreten";
                    String message = ErrorMessage + ":\r\n" + ex.Message;

                    throw new SelectDocumentException(message, ex, ErrorContext.PDF_VALIDATION_FAILED);
                }
                catch (Exception ex)
                {
                    ErrorMessage = "Beim Prüfen der Dokumente ist ein Fehler aufgetreten";
                    throw new SelectDocumentException(ErrorMessage, ex, ErrorContext);
                }
                finally
                {
                    procStat.SetFinished();
                }
            }
        }

        /// <summary>
        /// Any reason other than NONE becomes a PdfValidationException carrying that reason, which
        /// ValidateDocument catches separately.
        /// </summary>
        private static void ValidatePdf(byte[] pdf)
        {
            ValidationFailureReason validationFailureReason = PdfValidator.Validate(pdf, "");
            if (validationFailureReason != ValidationFailureReason.NONE)
            {
                throw new PdfValidator.PdfValidationException(validationFailureReason);
            }
        }

        /// <summary>
        /// Returns early when Addressees is already set. Otherwise it fills the client cache in
        /// every case, the law cache when that feature is licensed and enabled, and the order cache
        /// when Relations is licensed and order extraction is enabled. The lookups run inside each
        /// cache's lock, so a second document with the same key waits and reuses the result.
        /// Signature options are then computed for all collected addressees.
        /// </summary>
        private void LoadAddressees(DocumentListModel document, DocumentInfoViewModel documentVM)
        {
            if (documentVM.Addressees != null)
            {
                log.Debug("addressees already loaded");
                return;
            }
            var procStat = documentVM.AddProcessingStatus("Daten aus TORDEREL abrufen");
            DocumentInfoViewModel.ProcessingStatus stepStatus = null;

            try
            {
                log.Info("Determining potential participants");
                document.ExtDocumentInfo.OnPropertyChanged(null);
                var torderelAddressesReader = new TorderelAddressesReader(TorderelConnector, TorderelDataExtractor, DomainsService, settings);

                var clientKey = document.DocumentInfo.ClientId;
                var orderKey = "order" + document.DocumentInfo.OrderId + document.DocumentInfo.OrderYear;
                var lawKey = "law" + document.DocumentInfo.ClientId;

                IReadOnlyList<AddresseeModel> foundAddresseesByClientId = null;
                IReadOnlyList<AddresseeModel> foundAddresseesByOrder = null;
                IReadOnlyList<AddresseeModel> foundAddresseesByLaw = null;
                lock (cacheByClientId)
                {
                    if (!cacheByClientId.ContainsKey(clientKey))
                    {
                        var foundAddressesByClientId = torderelAddressesReader.GetByOrganizationAndAddressees(document.DocumentInfo);
                        if (foundAddressesByClientId != null)
                        {
                            foundAddresseesByClientId = foundAddressesByClientId
                                .Select(addr => new AddresseeModel(addr))
                                .ToList()
                                .AsReadOnly();

                            // Takes the display-name lock while the client-cache lock is held.
                            // Both locks are always taken in that order.
                            var displayName = GetClientDisplayName(document.DocumentInfo.ClientId);
                            foreach (var rcpt in foundAddresseesByClientId)
                            {
                                rcpt.ClientDisplayName = displayName;
                            }

                            log.Info("Checking SignatureOptions");
                            // stepStatus is set only when addresses were found, so the SetFinished
                            // below uses ?. for the empty case.
                            stepStatus = documentVM.AddProcessingStatus("Signaturoptionen bestimmen");
                            ErrorMessage = "Beim Abruf der verfügbaren Signaturoptionen aus FP Sign ist ein Fehler aufgetreten";
                            ErrorContext = ErrorContext.IGNORE;
                        }

                        // Stores null as well, which marks the client as checked. The merge
                        // further down leaves a null list out.
                        cacheByClientId[clientKey] = foundAddresseesByClientId;
                        stepStatus?.SetFinished();
                    }
                    foundAddresseesByClientId = cacheByClientId[clientKey];
                }

                log.Debug("TORDEREL Anwalt classic licensed: " + LicenseService.Features.Law.IsLicensed.ToString() + " | Enabled: " + settings.EnableLawExtraction.Value.ToString());
                if (!LicenseService.Features.Law.IsLicensed)
                {
                    log.Info("TORDEREL Anwalt classic not licensed, skipping law extraction");
                }
                else if (!settings.EnableLawExtraction.Value)
                {
                    log.Info("TORDEREL Anwalt classic not enabled, skipping law extraction");
                }
                else
                {
                    lock (cacheByLaw)
                    {
                        if (!cacheByLaw.ContainsKey(lawKey))
                        {
                            stepStatus = documentVM.AddProcessingStatus("Aktenbeteiligte bestimmen");
                            // torderel-informationen
                            var foundAddressesForLawFile = torderelAddressesReader.GetAddressesForLawFile(document.DocumentInfo);
                            // Starts as an empty list, so a null reader result is cached as empty
                            // and not as missing.
                            ReadOnlyCollection<AddresseeModel> lawAddressees = new List<AddresseeModel>().AsReadOnly();
                            if (foundAddressesForLawFile != null)
                            {
                                lawAddressees = foundAddressesForLawFile
                                    .Select(addr => new AddresseeModel(addr))
                                    .ToList().AsReadOnly();
                            }
                            stepStatus.SetFinished();
                            cacheByLaw[lawKey] = lawAddressees;
                        }
                        foundAddresseesByLaw = cacheByLaw[lawKey];
                    }
                }

                if (LicenseService.Features.Relations.IsLicensed)
                {
                    if (settings.EnableOrderManagementExtraction.Value)
                    {
                        lock (cacheByOrder)
                        {
                            if (!cacheByOrder.ContainsKey(orderKey))
                            {
                                log.Info("Checking EO comfort / order management");
                                stepStatus = documentVM.AddProcessingStatus("Zuständigkeiten bestimmen");
                                ErrorMessage = "Beim Abruf der Zuständigkeiten ist ein Fehler aufgetreten";
                                ErrorContext = ErrorContext.IGNORE;

                                ReadOnlyCollection<AddresseeModel> orderAddressees = new List<AddresseeModel>().AsReadOnly();
                                var foundAddressesForOrder = torderelAddressesReader.GetAddressesForOrder(document.DocumentInfo);
                                if (foundAddressesForOrder != null)
                                {
                                    orderAddressees = foundAddressesForOrder
                                                .Select(addr => new AddresseeModel(addr))
                                                .ToList().AsReadOnly();
                                }
                                cacheByOrder[orderKey] = orderAddressees;
                                stepStatus.SetFinished();
                            }
                            foundAddresseesByOrder = cacheByOrder[orderKey];
                        }
                    }
                }

                // Refreshed on every load, so the entry always shows the current cached client
                // name.
                document.ExtDocumentInfo.ClientDescription = GetClientDisplayName(document.DocumentInfo.ClientId);
                var addressesCollections = new List<IReadOnlyList<AddresseeModel>>();
                if (foundAddresseesByClientId != null)
                {
                    addressesCollections.Add(foundAddresseesByClientId);
                }
                if (foundAddresseesByOrder != null)
                {
                    addressesCollections.Add(foundAddresseesByOrder);
                }
                if (foundAddresseesByLaw != null)
                {
                    addressesCollections.Add(foundAddresseesByLaw);
                }

                // und selektieren
                try
                {
                    // Cached addressee models are shared between documents with the same keys.
                    // This loop therefore runs again on the same instances each time a document
                    // reuses a cache entry, which is why DetermineSupportedSignatureOptions locks
                    // each option list.
                    Parallel.ForEach(addressesCollections.SelectMany(addrColl => addrColl),
                            new ParallelOptions { MaxDegreeOfParallelism = this.degreeOfParallelism },
                            (addresseeModel) =>
                    {
                        torderelAddressesReader.PopulateDefaultSignatureOptions(addresseeModel);
                        DetermineSupportedSignatureOptions(addresseeModel);
                        PreselectSignatureOption(addresseeModel);
                    });
                }
                catch (AggregateException ex)
                {
                    log.Warn("Error determining supported signature options: " + ex.Flatten().Message, ex);
                    if (ex.Flatten().InnerExceptions.Any())
                    {
                        throw ex.Flatten().InnerExceptions.First();
                    }
                    else
                    {
                        throw ex;
                    }
                }

                // A list of the non-null collections, one for each source. Because it is now
                // non-null, a later call returns early.
                documentVM.Addressees = addressesCollections.AsReadOnly();

                log.Debug("Loading finished");

                // The new addressees are merged into WorkflowData right away, so the recipient
                // page does not wait for the rest of the pipeline.
                RefreshAvailableAddresses();
                OnPropertyChanged("DocumentInfoInProcess");
            }
            catch (Exception ex)
            {
                ErrorMessage = "Beim Abruf der Daten aus TORDEREL DMS ist ein Fehler aufgetreten";
                ErrorContext = ErrorContext.TORDEREL_CONNECT_NO_DATA;
                throw new SelectDocumentException(ErrorMessage, ex, ErrorContext);
            }
            finally
            {
                procStat.SetFinished();
                document.ExtDocumentInfo.OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Merges the addressees of all selected documents, not attachments. The first Distinct
        /// drops collections shared by documents that hit the same cache entry. The second drops
        /// duplicate addressee models. Example: two documents of one client share one client-cache
        /// list, so its addressees appear once. The result is sorted and then replaces the bound
        /// collection.
        /// </summary>
        public void RefreshAvailableAddresses()
        {
            // select all addressees
            List<AddresseeModel> newRcpts;

            wfdataAddresseesSemaphore.Wait();
            try
            {
                newRcpts = WorkflowData.SelectedDocuments
                    .Where(doc => doc?.Addressees != null)
                    .SelectMany(doc => doc.Addressees
                        .Where(a => a != null))
                    .Distinct()
                    .SelectMany(addrs => addrs)
                    .Distinct()
                    .ToList();

                newRcpts = Sort(newRcpts);

                // Addressees is bound to the UI, so it is replaced on the dispatcher. The update is
                // queued, not waited for, so a worker holding the semaphore never waits for a UI
                // thread that is itself waiting for the semaphore; the queue keeps the order.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    WorkflowData.Addressees.Clear();
                    WorkflowData.Addressees.AddRange(newRcpts);
                }));
            }
            finally
            {
                wfdataAddresseesSemaphore.Release();
            }
        }

        /// <summary>
        /// Orders by AddressScope, then Surname, then FirstName, and returns a new list. LINQ
        /// ordering is stable, so addressees equal on all three keys keep their input order.
        /// </summary>
        public static List<AddresseeModel> Sort(List<AddresseeModel> collectedAddresses)
        {
            // sortieren
            collectedAddresses = collectedAddresses
                .OrderBy(addr => addr.AddressScope)
                .ThenBy(addr => addr.Surname)
                .ThenBy(addr => addr.FirstName)
                .ToList();
            return collectedAddresses;
        }

        /// <summary>
        /// Picks the configured default signature when this addressee offers it, and otherwise
        /// assigns AdvancedSignature without checking the list. Each run also sets Selected back to
        /// false.
        /// </summary>
        private void PreselectSignatureOption(AddresseeModel addr)
        {
            var configuredOption = settings.LorreTixDefaultSignature.Value;
            if (addr.AvailableSignatureOptions.Contains(configuredOption))
            {
                addr.SelectedSignatureOption = configuredOption;
            }
            else
            {
                addr.SelectedSignatureOption = SignatureOption.AdvancedSignature;
            }
            addr.Selected = false;
        }

        /// <summary>
        /// Signing counts as requested when the addressee has any phone number. For each email,
        /// options the checker rejects for that address are removed. The loop goes over a copy,
        /// because removing from the list being enumerated would throw.
        /// </summary>
        private void DetermineSupportedSignatureOptions(AddresseeModel addr)
        {
            var signingIsRequested = addr.PhoneNumbers.Any();

            foreach (var entry in addr.SignatureOptionsByEmail)
            {
                // look out: this is a collection, so we need to handle the locking and remove the options
                lock (entry.Value)
                {
                    foreach (var option in entry.Value.ToList())
                    {
                        if (!signatureChecker.IsSignatureLevelAllowed(entry.Key, signingIsRequested, option))
                        {
                            entry.Value.Remove(option);
                        }
                    }
                }

            }
            // Assigns the property to itself, which runs its setter again after the option lists
            // have changed.
            addr.SelectedMailAddress = addr.SelectedMailAddress;
        }


        /// <summary>
        /// One selected entry gives the workflow title, two or more give the folder title, each
        /// with the first entry's client name. The name lookup may reach TorderelConnector on first
        /// use, and this getter runs on the UI thread.
        /// </summary>
        public String DocumentFolderHeader
        {
            get
            {
                string result = "FP Sign Dokumentenmappe";
                if (WorkflowData != null && WorkflowData.SelectedDocuments.Any())
                {
                    if (WorkflowData.SelectedDocuments.Count == 1)
                    {
                        result = "FP Sign Workflow - " + GetClientDisplayName(WorkflowData.SelectedDocuments[0].DocumentInfo.ClientId);
                    }
                    else
                    {
                        result = "FP Sign Dokumentenmappe - " + GetClientDisplayName(WorkflowData.SelectedDocuments[0].DocumentInfo.ClientId);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Starts a move drag with the row's DataContext once the left button is held during a
        /// mouse move. DoDragDrop returns only when the drag ends.
        /// </summary>
        public void LorreTixFolderListView_MouseMove(FrameworkElement frameworkElement, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    object viewModelData = frameworkElement.DataContext;
                    DragDrop.DoDragDrop(frameworkElement, new DataObject(DataFormats.Serializable, viewModelData), DragDropEffects.Move);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Document-Ordner-View-Command

        private ICommand listViewItemUp;
        public ICommand ListViewItemUp
        {
            get
            {
                if (listViewItemUp == null)
                {
                    listViewItemUp = new CommandHandler<DocumentInfoViewModel>(x => MoveDocumentUp(x), x => CanMoveDocumentUp(x));
                }

                return listViewItemUp;
            }
        }

        private ICommand renameDocumentCommand;
        public ICommand RenameDocumentCommand
        {
            get
            {
                if (renameDocumentCommand == null)
                {
                    renameDocumentCommand = new CommandHandler<DocumentInfoViewModel>(x => RenameDocument(x), x => CanRename(x));
                }

                return renameDocumentCommand;
            }
        }

        private ICommand combineDocumentsCommand;
        public ICommand CombineDocumentsCommand
        {
            get
            {
                if (combineDocumentsCommand == null)
                {
                    combineDocumentsCommand = new CommandHandler<WorkflowData>(x => OnCombineDocuments(x), x => CanCombineDocuments(x));
                }

                return combineDocumentsCommand;
            }
        }

        private ICommand renameDocumentGroupCommand;
        public ICommand RenameDocumentGroupCommand
        {
            get
            {
                if (renameDocumentGroupCommand == null)
                {
                    renameDocumentGroupCommand = new CommandHandler<WorkflowData>(x => Rename(x), x => CanRename(x));
                }

                return renameDocumentGroupCommand;
            }
        }

        /// <summary>
        /// With Ctrl held, the entry is not renamed. Its content is written to the temporary file
        /// name plus ".pdf" and opened with the shell's default handler, and failures are only
        /// logged. Without Ctrl, a modal rename dialog owned by the main window edits the entry.
        /// </summary>
        public void RenameDocument(DocumentInfoViewModel doc)
        {
            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                try
                {
                    var tempFile = Path.GetTempFileName() + ".pdf";
                    log.Debug($"saving temp file to {tempFile}");
                    File.WriteAllBytes(tempFile, doc.DocumentInfo.FileContent);

                    Process.Start(tempFile);
                }
                catch (Exception ex)
                {
                    log.Warn(ex);
                }
                return;
            }

            var dlg = new DocumentInfoRenameDialog();
            dlg.Model.ExtDocumentInfo = doc;
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
        }

        public bool CanRename(DocumentInfoViewModel o)
        {
            return true;
        }

        /// <summary>
        /// Opens the modal dialog that renames the document group through the shared WorkflowData.
        /// </summary>
        public void Rename(WorkflowData wfData)
        {
            var dlg = new DocumentGroupRenameDialog();
            dlg.Model.WorkflowData = wfData;
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Needs at least two entries without IsAttachment, every selected entry with a pdf
        /// extension, and none still processing. Example: two PDFs and one docx give false.
        /// </summary>
        public bool CanCombineDocuments(WorkflowData wfData)
        {
            if (wfData?.SelectedDocuments == null)
            {
                return false;
            }
            if (wfData.SelectedDocuments.Where(di => !di.DocumentInfo.IsAttachment).Count() < 2)
            {
                return false;
            }
            if (wfData.SelectedDocuments.Any(di => !di.DocumentInfo.FileExtension.Equals("pdf", StringComparison.CurrentCultureIgnoreCase)))
            {
                // skip if not all are PDF
                return false;
            }
            if (wfData.SelectedDocuments.Any(di => di.IsInProcess))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Concatenates the content of the non-attachment entries in their current order and stores
        /// the result in entry 0, marked as combined. All other entries are unselected, and
        /// placeholder detection runs again on the merged PDF. Example: with A, B and C selected, A
        /// holds A+B+C and B and C are unselected. A failure is shown in a message box.
        /// </summary>
        public void OnCombineDocuments(WorkflowData wfData)
        {
            log.Info("Combining documents");
            try
            {
                var docs = wfData.SelectedDocuments.Where(di => !di.DocumentInfo.IsAttachment).Select(di => di.DocumentInfo.FileContent).ToArray();
                log.Debug("Combining " + docs.Count().ToString() + " documents");
                var combined = PdfTools.Concatenate(docs);
                log.Debug("Combination finished, updating document state");
                wfData.SelectedDocuments[0].DocumentInfo.FileContent = combined;
                wfData.SelectedDocuments[0].DocumentInfo.IsCombinedDocument = true;

                // Counts down to index 1, so lower indexes stay valid if Unselect removes an entry
                // from SelectedDocuments.
                for (var i = wfData.SelectedDocuments.Count - 1; i > 0; i--)
                {
                    Unselect(wfData.SelectedDocuments[i]);
                }

                try
                {
                    // Marked busy during detection so Next and Combine stay disabled. The finally
                    // clears the flag even when detection throws.
                    wfData.SelectedDocuments[0].IsInProcess = true;
                    // rerun for tags
                    wfData.SelectedDocuments[0].IsPlaceholderDetected = false;
                    DetectPlaceholders(wfData.SelectedDocuments[0]);
                }
                finally
                {
                    wfData.SelectedDocuments[0].IsInProcess = false;
                }

                log.Info("Document combination finished");
            }
            catch (Exception ex)
            {
                log.Warn("Document combination failed: " + ex.Message, ex);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    System.Windows.MessageBox.Show("Dokumente konnten nicht kombiniert werden: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
                });
            }
        }

        /// <summary>
        /// Untick the list model that owns this view model, if one is found, and then rebuild the
        /// merged addressees.
        /// </summary>
        private void Unselect(DocumentInfoViewModel item)
        {
            var listModel = GetListModelForDocumentInfo(item);
            if (listModel != null)
            {
                listModel.IsSelected = false;
            }
            RefreshAvailableAddresses();
        }

        /// <summary>
        /// Matches with == on the view model, so it finds the list model that owns this exact
        /// ExtDocumentInfo. A null item returns null.
        /// </summary>
        private DocumentListModel GetListModelForDocumentInfo(DocumentInfoViewModel item)
        {
            if (item == null)
            {
                return null;
            }

            return this.AllTorderelDocumentGroups
                .SelectMany(di => di.Documents)
                .Where(dlm => dlm?.ExtDocumentInfo != null)
                .Where(dlm => dlm.ExtDocumentInfo == item)
                .FirstOrDefault();
        }

        public bool CanRename(WorkflowData o)
        {
            return true;
        }

        /// <summary>
        /// Removes the entry and inserts it one index earlier. Example: index 2 goes to index 1.
        /// CanMoveDocumentUp requires an index above 0, otherwise the insert would get -1.
        /// </summary>
        private void MoveDocumentUp(DocumentInfoViewModel item)
        {
            var pos = WorkflowData.SelectedDocuments.IndexOf(item);
            WorkflowData.SelectedDocuments.RemoveAt(pos);
            pos--;
            WorkflowData.SelectedDocuments.Insert(pos, item);
        }

        private bool CanMoveDocumentUp(DocumentInfoViewModel item)
        {
            return WorkflowData.SelectedDocuments.IndexOf(item) > 0;
        }

        private ICommand listViewItemDown;
        public ICommand ListViewItemDown
        {
            get
            {
                if (listViewItemDown == null)
                {
                    listViewItemDown = new CommandHandler<DocumentInfoViewModel>(x => MoveDocumentDown(x), x => CanMoveDocumentDown(x));
                }

                return listViewItemDown;
            }
        }

        /// <summary>
        /// Mirror of MoveDocumentUp. Example: index 0 goes to index 1. CanMoveDocumentDown keeps
        /// the insert index within the list.
        /// </summary>
        private void MoveDocumentDown(DocumentInfoViewModel item)
        {
            var pos = WorkflowData.SelectedDocuments.IndexOf(item);
            WorkflowData.SelectedDocuments.RemoveAt(pos);
            pos++;
            WorkflowData.SelectedDocuments.Insert(pos, item);
        }

        private bool CanMoveDocumentDown(DocumentInfoViewModel item)
        {
            return WorkflowData.SelectedDocuments.IndexOf(item) < WorkflowData.SelectedDocuments.Count - 1;
        }

        #endregion
        #region Document-Tabelle-View-Commands

        /// <summary>
        /// The getter is true when every document in the enabled groups is selected, including when
        /// there are none. Setting false clears both lists and unticks everything. Setting true
        /// ticks the unselected documents of the enabled groups. Both paths refresh all bindings.
        /// </summary>
        public bool AllSelected
        {
            get
            {
                return this.AllTorderelDocumentGroups
                    .Where(dg => dg.IsEnabled == true) // all selectable groups
                    .SelectMany(dg => dg.Documents)
                    .All(doc => doc.IsSelected);
            }
            set
            {
                if (!value)
                {
                    UnselectAllDocuments();
                }
                else
                {
                    SelectAllDocuments();
                }

                OnPropertyChanged("AllSelected");
                OnPropertyChanged("");
            }
        }

        /// <summary>
        /// Clears both lists directly and resets every model's tick and attachment flag. The
        /// addressee list is then rebuilt, which leaves it empty.
        /// </summary>
        private void UnselectAllDocuments()
        {
            log.Debug("UnselectAllDocuments()");
            this.WorkflowData.SelectedDocuments.Clear();
            this.WorkflowData.SelectedAttachments.Clear();
            foreach (var docModel in this.AllTorderelDocumentGroups.SelectMany(di => di.Documents))
            {
                docModel.IsSelected = false;
                docModel.DocumentInfo.IsAttachment = false;
            }
            RefreshAvailableAddresses();
            log.Debug("/UnselectAllDocuments()");
        }

        /// <summary>
        /// Ticks only the unselected documents of groups enabled at the moment each group is
        /// visited, then rebuilds the merged addressees.
        /// </summary>
        private void SelectAllDocuments()
        {
            log.Debug("SelectAllDocuments()");
            foreach (var torderelDocGroup in this.AllTorderelDocumentGroups)
            {
                if (torderelDocGroup.IsEnabled)
                {
                    torderelDocGroup.Documents.ForEach(doc =>
                    {
                        if (!doc.IsSelected)
                        {
                            doc.IsSelected = true;
                        }
                    });
                }
            }
            RefreshAvailableAddresses();
            log.Debug("/SelectAllDocuments()");
        }

        #endregion
    }
}
