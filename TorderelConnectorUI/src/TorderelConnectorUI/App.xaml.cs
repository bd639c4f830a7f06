/*
 * Starts the WPF application and builds the shared ServiceData in two halves that run at the same
 * time: login on the UI thread and service setup on a worker thread. After a license check, it
 * hands control to the mode taken from the command line. WORKFLOW mode opens the wizard. SIGNATURE
 * mode runs one document through a worker task: fetch it, let the user pick it, download it,
 * repair it, optionally convert it, validate it, find placeholders, start the signature and save a
 * document group. During that run, the worker reports progress through ServiceData.State, which
 * the process window displays, and closes the window when it is done.
 */
using com.lorretix.apiv2.Models;
using TorderelAgent.Remote.Client;
using TorderelConnectorService;
using TorderelConnectorService.Extensions;
using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Models;
using DE.Zalritec.Torderel.CommonLib.Models.License;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.CommonUI;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Configuration.Models;
using DE.Zalritec.Torderel.ConnectorUI;
using DE.Zalritec.Torderel.ConnectorUI.Model;
using DE.Zalritec.Torderel.ConnectorUI.Windows;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.Storage.Models;
using log4net;
using PdfLib;
using PdfLib.data;
using PdfLib.Validation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DE.Zalritec.Torderel.ConnectorUI.Tools;
using DE.Zalritec.Torderel.ConnectorUI.ViewModel;

namespace TorderelConnectorUI
{
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Assigned once in OnStartup and read by every later step, including the worker thread and
        /// the signature task. It is null until OnStartup sets it, so
        /// SetProcessingStatesErrorMessage throws a NullReferenceException if it is called earlier.
        /// </summary>
        internal static ServiceData ServiceData { get; private set; }

        #region Startup

        /// <summary>
        /// Turns on startup profiling so later launches can JIT methods on several cores. Any
        /// failure is only logged as a warning, and the application is still constructed.
        /// </summary>
        public App()
        {
            try
            {
                // The profile folder is created first so that SetProfileRoot points at a directory
                // that exists.
                Directory.CreateDirectory(PathNames.ProfileRootDir_Connector);
                ProfileOptimization.SetProfileRoot(PathNames.ProfileRootDir_Connector);
                ProfileOptimization.StartProfile("Startup.Profile");
            }
            catch (Exception ex)
            {
                log.Warn(ex);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Dialogs such as the config dialog and the process window open and close during
            // startup. Under the default shutdown mode, closing one of them could end the
            // application. With this setting, the Current?.Shutdown call at the end of this method
            // ends it.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            try
            {
                var totalSw = new Stopwatch();
                totalSw.Start();

                var startTime = DateTime.Now;

                // Debug logging and the LorreTix service are set up before the worker thread starts,
                // because that thread and the login steps both use the ServiceData returned here.
                ServiceData = AppStartup.CreateServiceHost()
                    .Timed(x => AppStartup.InitDebugLoggingActivator(x))
                    .Timed(x => AppStartup.InitLorreTixService(x));

                // Written by the worker thread and read only after thread.Join(). Join guarantees
                // the main thread sees the value that was assigned.
                Exception threadException = null;
                var thread = new Thread(() =>
                {
                    try
                    {
                        // These steps run in order on the worker. The first one that throws skips
                        // the rest, and its exception is kept so the main thread can rethrow it.
                        ServiceData.Timed(x => AppStartup.InitUpdateService(x))
                            .Timed(x => AppStartup.InitTorderelConnectionFactory(x))
                            .Timed(x => AppStartup.InitResponsibilityService(x))
                            .Timed(x => AppStartup.InitDocumentDao(x))
                            .Timed(x => AppStartup.InitTorderelAgentClient(x))
                            .Timed(x => AppStartup.InitDomainsService(x))
                            .Timed(x => AppStartup.InitTorderelConnector(x))
                            .Timed(x => AppStartup.InitDocumentConverters(x));
                    }
                    catch (Exception ex)
                    {
                        log.Debug(ex);
                        threadException = ex;
                    }
                })
                {
                    // A background thread does not keep the process alive. If login throws before
                    // Join, the main thread goes straight to shutdown without waiting for this
                    // thread.
                    IsBackground = true
                };
                thread.Start();

                // LoginService
                ServiceData.Timed(x => AppStartup.InitCommandLineParser(x))
                    .Timed(x => AppStartup.AuthenticateUser(x));

                // Login and authentication run on this thread while the background thread builds
                // the TORDEREL and document services. The Join makes both halves finish before
                // licensing and workflow setup, which need services from both.
                thread.Join();

                // A worker exception is rethrown here so the catch blocks below handle it. A
                // SoftExitException from the worker still ends the run quietly, and any other
                // exception is logged as an error.
                if (threadException != null)
                {
                    throw threadException;
                }

                // LicenseService
                ServiceData.Timed(x => AppStartup.InitLicenseService(x))
                    .Timed(x => AppStartup.ShowConfigDialogIfRequired(x))
                    .Timed(x => AppStartup.CheckDefaultBrowser(x))
                    .Timed(x => AppStartup.InitWorkflowData(x));

                // Elapsed time is measured from ServiceData.ProcessTimer, not from the local
                // stopwatch.
                log.Info($"[Timing] LoginService end.... TimeSpan: {(DateTime.Now - ServiceData.ProcessTimer).TotalMilliseconds}ms");
                log.Debug("TorderelConnector.IsLicensed: " + ServiceData?.LicenseService?.Features?.TorderelConnector?.IsLicensed);
                // Checked only after InitLicenseService and the optional config dialog have run.
                // An unlicensed install shows a message box and then leaves through
                // SoftExitException, which is logged at info level.
                if (!ServiceData.LicenseService.Features.TorderelConnector.IsLicensed)
                {
                    log.Error("TORDEREL Connector is not licensed!");
                    MessageBox.Show("Die Anwendung ist nicht lizenziert - bitte kontaktieren Sie " + Globals.SUPPORT_ADDRESS, "Lizenzierungsfehler", MessageBoxButton.OK);
                    throw new SoftExitException();
                }

                // WORKFLOW and SIGNATURE each block in ShowDialog until their window closes.
                // CONFIGURATION, and any other mode, does nothing more here because the config
                // dialog was already offered during startup.
                switch (ServiceData.CommandlineParser.Mode)
                {
                    case DE.Zalritec.Torderel.ConnectorUI.Tools.CommandlineParser.CommandlineMode.WORKFLOW:
                        StartWizardWorkflow(ServiceData.CommandlineParser);
                        break;
                    case DE.Zalritec.Torderel.ConnectorUI.Tools.CommandlineParser.CommandlineMode.SIGNATURE:
                        StartSignature(ServiceData.CommandlineParser, ServiceData.TorderelConnector, ServiceData.LorreTixService, ServiceData.WorkflowData, ServiceData.TorderelAgentClient);
                        break;
                    case DE.Zalritec.Torderel.ConnectorUI.Tools.CommandlineParser.CommandlineMode.CONFIGURATION:
                        break;
                    default:
                        break;
                }

                // Runs only after the chosen mode's window has closed. The Process object that is
                // returned is discarded, and an exception from Start reaches the general catch
                // below.
                _ = Process.Start("fp-sign-agent:start");
            }
            catch (SoftExitException)
            {
                log.Info("Anwendung beendet");
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            // Reached after success, a soft exit or an error. Under OnExplicitShutdown this call
            // is what ends the application.
            Current?.Shutdown();
        }

        #endregion Startup

        /// <summary>
        /// Static entry point for code that has no ServiceData reference. It forwards the message
        /// and context to the shared processing state.
        /// </summary>
        public static void SetProcessingStatesErrorMessage(string message, ErrorContext context) => ServiceData.State.SetErrorMessage(message, context);

        /// <summary>
        /// Builds the wizard view model from the services collected during startup and shows it as
        /// a modal dialog. Only errors from construction, Init and ShowDialog reach the catch.
        /// </summary>
        private void StartWizardWorkflow(CommandlineParser commandlineParser)
        {
            try
            {
                var viewModel = new WorkflowWizardViewModel();
                viewModel.Init(commandlineParser, ServiceData.TorderelConnector, ServiceData.TorderelDataExtractor, ServiceData.WorkflowData, ServiceData.DomainsService, ServiceData.TorderelAgentClient, ServiceData.LicenseService, ServiceData.LorreTixService);

                var viewWindow = new WorkflowWizardWindow
                {
                    DataContext = viewModel
                };

                var cts = new CancellationTokenSource();
                viewWindow.Closing += (_, __) => { cts.Cancel(); };

                // Loading runs on a worker without being awaited, so the dialog opens at once.
                // Closing the window cancels the token and stops loading that is still in progress.
                // Exceptions from the task are not seen by the catch below.
                _ = Task.Run(() => viewModel.InitAndLoadDocumentsAsync(cts.Token));

                _ = viewWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message, ex);
                var message = "Es ist ein Fehler aufgetreten\r\n" + ex.Message;
                var errorContext = ErrorContext.IGNORE;
                // A ConnectorBaseException carries its own ErrorContext, which replaces the IGNORE
                // default.
                if (ex is ConnectorBaseException connectorEx)
                {
                    errorContext = connectorEx.ErrorContext;
                }

                ServiceData.State.SetErrorMessage(message, errorContext);
                ContextHelper.PopulateCurrentContext(ex);
            }
        }

        /// <summary>
        /// The worker task below does the whole signature run, while the UI thread stays inside
        /// processWindow.ShowDialog() at the end of this method. The worker closes the window
        /// through its Dispatcher after success, or when no document is chosen. After an error the
        /// window stays open, showing the error through the shared State.
        /// </summary>
        private void StartSignature(CommandlineParser commandlineParser, TorderelConnectorService.TorderelConnector torderelConnector, LorreTixService lorreTixService, WorkflowData workflowData, TorderelAgentClient torderelAgentClient)
        {
            log.Info("Starting signature");
            var processWindow = new ProcessWindow();
            // The window is published in ServiceData and bound to the shared State, so every State
            // call from the worker shows up in this window.
            ServiceData.MainWindow = processWindow;

            processWindow.ProcessingState = ServiceData.State;

            var logPrefix = "[new] ";

            _ = Task.Run(() =>
            {
                // message and context are updated before each step so the catch can say which step
                // failed. For example, if DownloadDocumentContents throws, message is the download
                // text and context is still TORDEREL_DMS_NO_DATA from the fetch step, because
                // context is not changed again until validation.
                var message = "Es ist ein Fehler aufgetreten";
                var context = ErrorContext.IGNORE;
                try
                {
                    log.Info("Starting signature");

                    var state = ServiceData.State;
                    state.SetStatus("Beginn der Signatur", true);

                    log.Debug("Getting document-id from json file");
                    message = "Bei der Übergabe der Dokumenten-Informationen ist ein Fehler aufgetreten";
                    context = ErrorContext.TORDEREL_DMS_NO_DATA_FROM_JSON;

                    state.SetMessage("Dokumenteninformationen werden aus TORDEREL abgerufen");

                    message = "Beim Abruf des Dokuments aus TORDEREL DMS ist ein Fehler aufgetreten";
                    context = ErrorContext.TORDEREL_DMS_NO_DATA;
                    log.Debug("Getting document and metadata");
                    var jsonRequest = commandlineParser.ParseCommandlineRequest();

                    var documentData = new Dictionary<string, List<DocumentInfo>>();
                    // Fetches every selected item at the same time. An item with a structure_id is
                    // looked up with that structure, and any other item gets all its document
                    // infos. If selection is null, Parallel.ForEach throws ArgumentNullException.
                    // An exception thrown inside the loop arrives as an AggregateException.
                    Parallel.ForEach(jsonRequest.selection, item =>
                    {
                        var structure = item.structure_id;
                        var hasStructure = structure != null;
                        log.Info(item.document_id + " => " + item.type);
                        var document = hasStructure
                            ? torderelConnector.GetDocumentInfo(item.document_id, structure.ToString(), ServiceData.Settings.LorreTixSetDocumentNameToFileName.Value)
                            : torderelConnector.GetDocumentInfos(item.document_id, ServiceData.Settings.LorreTixSetDocumentNameToFileName.Value);

                        // Dictionary is not thread-safe, so every Add from the parallel loop is
                        // serialized. If the same document_id appears twice, Add throws
                        // ArgumentException, which surfaces through the AggregateException.
                        lock (documentData)
                        {
                            documentData.Add(item.document_id, document);
                        }
                    });

                    // May block this worker while the selection dialog is shown on the UI thread.
                    var selectedDocument = SelectDocument(documentData, processWindow);
                    // No data, or a cancelled selection, closes the window with no error. Nothing
                    // is downloaded or stored in that case.
                    if (selectedDocument == null || selectedDocument?.Value == null)
                    {
                        processWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(processWindow.Close));
                        return;
                    }

                    DocumentInfoTools.FlattenLinks(selectedDocument.Value.Value);
                    log.Info("Downloading document from TORDEREL");
                    state.SetMessage("Dokument aus TORDEREL herunterladen");
                    message = "Bei Herunterladen des Dokuments aus TORDEREL ist Fehler aufgetreten";
                    // Loads the file content into the selected DocumentInfo, which the later
                    // repair, conversion, validation and placeholder steps all read and change in
                    // place.
                    torderelConnector.DownloadDocumentContents(selectedDocument.Value.Value);

                    // file was downloaded successful
                    var repairWrapper = new RepairWrapper(ServiceData.Settings);
                    // Runs on the downloaded content, before conversion and PDF validation.
                    repairWrapper.RepairIfNecessary(selectedDocument.Value.Value);

                    if (ServiceData.Settings.LocalWordConversionEnabled.Value)
                    {
                        log.Info("Trying to convert document");
                        state.SetMessage("Konvertiere Dokument");
                        message = "Bei der Dokumentenkonvertierung ist Fehler aufgetreten";
                        // Convert may replace both FileContent and FileExtension. A converter
                        // whose TargetExtension is "pdf" therefore makes the PDF checks below
                        // apply to a document that arrived in another format.
                        Convert(selectedDocument);
                    }

                    // The view model wraps the same DocumentInfo object, so the changes made above
                    // are the content that gets signed.
                    var docVm = new DocumentInfoViewModel(selectedDocument.Value.Value);

                    // ToGroupWithDocuments later builds the stored group from this list.
                    workflowData.SelectedDocuments.Add(docVm);

                    if ("pdf".Equals(docVm.DocumentInfo.FileExtension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        state.SetMessage("Prüfe Dokumente");
                        message = "Beim Prüfen der Dokumente ist ein Fehler aufgetreten";
                        context = ErrorContext.TORDEREL_DOK_VALIDATION_FAILED;
                        // Any nonzero result makes HandleValidationResult throw, so an invalid PDF
                        // stops the run before the client lookup and the signature start.
                        var validationResult = PdfValidator.Validate(docVm.DocumentInfo.FileContent, docVm.DocumentInfo.SelectedFilename);
                        HandleValidationResult(workflowData, validationResult);
                    }
                    state.Message = "Mandanteninformationen werden aus TORDEREL abgerufen";
                    message = "Beim Abruf der Mandanteninformationen aus DATEVconnect ist ein Fehler aufgetreten";
                    context = ErrorContext.TORDEREL_CONNECT_NO_DATA;
                    log.Debug(logPrefix + "Getting client information");
                    var client = torderelConnector.GetClientForUserId(selectedDocument.Value.Value.ClientId);
                    // Stored as the group's client name, in the wizard's "name (number)" form.
                    docVm.ClientDescription = client == null ? "" : client.Name + " (" + client.Number + ")";
                    log.Debug("Loading finished");

                    // prepare document for upload
                    List<TextPosition> preselectedPlaceholderPosition = null;
                    // Placeholder detection runs only for PDFs that have configured keywords and a
                    // license for the placeholder feature. Each missing condition is only logged,
                    // and the run continues without placeholders.
                    if ("pdf".Equals(docVm.DocumentInfo.FileExtension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (ServiceData.Settings.PlaceholderKeywords == null
                            || ServiceData.Settings.PlaceholderKeywords.Count == 0)
                        {
                            log.Debug("No Placeholders defined");
                        }
                        else if (!ServiceData.LicenseService.Features.Placeholder.IsLicensed)
                        {
                            log.Info("Placeholder detection not licensed");
                        }
                        else
                        {
                            state.Message = "Platzhalter werden gesucht";
                            message = "Bei der Platzhaltererkennung ist ein Fehler aufgetreten";
                            context = ErrorContext.PDF_DETECTION_FAILED;
                            // The detector works on a file path, so the content goes to a temp
                            // file. When keywords are removed, the detector edits that file, and
                            // its bytes are read back as the new content. The temp file is
                            // deleted also when detection throws.
                            var tempFilename = Path.GetTempFileName();
                            try
                            {
                                File.WriteAllBytes(tempFilename, docVm.DocumentInfo.FileContent);

                                var detector = new PdfCoordinateDetector
                                {
                                    RemoveText = ServiceData.Settings.PlaceholderRemoveKeywordsFromPdf.Value,
                                    UseRegex = false,
                                    AdjustSizeToField = ServiceData.Settings.PlaceholderAdjustPosition.Value
                                };

                                docVm.Placeholders = detector.Detect(
                                        tempFilename,
                                        ServiceData.Settings.PlaceholderDesiredWidth.Value,
                                        ServiceData.Settings.PlaceholderDesiredHeight.Value,
                                        ServiceData.Settings.PlaceholderSignaturePosition.Value,
                                        ServiceData.Settings.PlaceholderKeywords?.ToList());

                                if (ServiceData.Settings.PlaceholderRemoveKeywordsFromPdf.Value)
                                {
                                    docVm.DocumentInfo.FileContent = File.ReadAllBytes(tempFilename);
                                }
                            }
                            finally
                            {
                                File.Delete(tempFilename);
                            }
                        }

                        if (docVm.Placeholders != null && docVm.Placeholders.Any())
                        {
                            string selectedPlaceholder = null;
                            PlaceholderSelectWindow wnd = null;
                            // The selection window is created and shown on the UI thread. Invoke
                            // blocks this worker until the user closes it. An empty selection
                            // leaves the position null, and LorreTix is then started without a
                            // preselected placeholder.
                            Dispatcher.Invoke(() =>
                            {
                                wnd = new PlaceholderSelectWindow(docVm.Placeholders);
                                wnd.Owner = processWindow;
                                _ = wnd.ShowDialog();
                                selectedPlaceholder = wnd.Model.SelectedPlaceholder;
                            });
                            if (!string.IsNullOrEmpty(selectedPlaceholder))
                            {
                                // The chosen name is the key into the detected placeholders, which
                                // gives the text positions passed on as the preselected position.
                                preselectedPlaceholderPosition = docVm.Placeholders[selectedPlaceholder];
                            }
                        }
                    }

                    state.SetMessage("Daten werden an FP Sign übertragen");
                    message = "Bei der Übergabe Daten an FP Sign ist ein Fehler aufgetreten";
                    context = ErrorContext.LORRETIX_GENERIC_ERROR;
                    // The starting value is always replaced by the switch. AlwaysUse gives true,
                    // AlwaysSkip gives false, and any other mode gives null, which leaves the
                    // decision to StartSignature.
                    bool? useSignatureMetadata = true;

                    switch (ServiceData.Settings.SignatureMetadataEmbedMode.Value)
                    {
                        case SignatureMetadataEmbedMode.AlwaysUse:
                            useSignatureMetadata = true;
                            break;

                        case SignatureMetadataEmbedMode.AlwaysSkip:
                            useSignatureMetadata = false;
                            break;

                        default:
                            useSignatureMetadata = null;
                            break;
                    }

                    // Returns the token and its expiry date, which are stored in the saved group
                    // below.
                    var post = lorreTixService.StartSignature(
                        workflowData,
                        selectedDocument.Value.Value,
                        preselectedPlaceholderPosition,
                        useSignatureMetadata);
                    log.Info(logPrefix + "Received documentToken " + post.Token);

                    log.Debug("Storing process information");
                    state.SetMessage("Status wird gespeichert");

                    message = "Bei Speichern des Status ist ein Fehler aufgetreten";
                    var groupWithDocuments = ToGroupWithDocuments(workflowData, ServiceData.LoginService, post.Token, post.TokenExpirationDate);
                    // ToGroupWithDocuments always sets JobType.Workflow, so a signature run
                    // overrides it here.
                    groupWithDocuments.DocumentGroup.JobType = JobType.Signature;

                    // Saving goes to the central server only when the agent service is both
                    // enabled in settings and licensed. In every other case it goes to the local
                    // DocumentDao.
                    if (ServiceData.Settings.AgentServiceEnabled
                        && ServiceData.LicenseService.Features.AgentService.IsLicensed)
                    {
                        SaveRemote(logPrefix, groupWithDocuments, ServiceData.Settings);
                    }
                    else
                    {
                        SaveLocal(ServiceData.DocumentDao, logPrefix, groupWithDocuments);
                    }

                    var document = selectedDocument.Value.Value;
                    // update TORDEREL DMS document state
                    var statusSignatureStarted = ServiceData.Settings.DmsStatusSignatureStarted;
                    // An empty status setting skips the DMS update. A failed update is only logged
                    // and does not stop the run.
                    if (!string.IsNullOrEmpty(statusSignatureStarted))
                    {
                        state.SetStatus("Aktualisiere Status im TORDEREL DMS");
                        // From here on, a failure is reported with context IGNORE.
                        context = ErrorContext.IGNORE;
                        log.Info(logPrefix + "Setting document state to " + statusSignatureStarted);
                        if (!torderelConnector.UpdateDocumentState(document.Id, statusSignatureStarted))
                        {
                            log.Warn(logPrefix + "Failed to set document state to " + statusSignatureStarted);
                        }
                    }

                    // The result is discarded, so a failure here does not stop the run from
                    // finishing.
                    _ = torderelConnector.TryAddDispatcherInformation(document.Id, "Signatur mit FP Sign");

                    state.SetStatus(loading: false, processingFinished: true);

                    processWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(processWindow.Close));
                }
                catch (Exception ex)
                {
                    // unwrap multiple exceptions if required
                    if (ex is AggregateException aggEx && aggEx.InnerExceptions != null && aggEx.InnerExceptions.Count > 0)
                    {
                        ex = aggEx.InnerExceptions[0];
                        foreach (var e in aggEx.InnerExceptions)
                        {
                            log.Warn(logPrefix + e.Message, e);
                        }
                    }

                    log.Warn(logPrefix + ex.Message, ex);
                    // The step text is followed by the exception text. For example, a validation
                    // failure shows the "Prüfe Dokumente" step message with "Ungültiges PDF
                    // Dokument" on the next line.
                    var messageDetail = message + "\r\n" + ex.Message;
                    var errorContext = context;
                    if (ex is ConnectorBaseException connectorEx)
                    {
                        errorContext = connectorEx.ErrorContext;
                    }

                    ServiceData.State.SetErrorMessage(messageDetail, errorContext, false);
                    ContextHelper.PopulateCurrentContext(ex);
                }
            });
            _ = processWindow.ShowDialog();
        }

        /// <summary>
        /// Builds the record that is saved after the signature starts. The group holds the token,
        /// its expiry and the login user name, and one Document per selected non-attachment entry.
        /// Attachments are left out of the saved documents.
        /// </summary>
        private GroupWithDocuments ToGroupWithDocuments(WorkflowData workflowData, LoginService loginService, string token, DateTime expiry)
        {
            var groupWithDocuments = new GroupWithDocuments
            {
                DocumentGroup = new DocumentGroup
                {
                    ClientName = workflowData.ClientDescription ?? "",
                    Created = DateTime.Now,
                    LastUpdate = DateTime.Now,
                    LorreTixToken = token,
                    LorreTixTokenExpiry = expiry,
                    JobType = JobType.Workflow,
                    LorreTixAccount = loginService.Username
                }
            };

            foreach (var docInfo in
                workflowData.SelectedDocuments.Where(di => !di.DocumentInfo.IsAttachment))
            {
                var document = docInfo.DocumentInfo.ToDocument();
                document.DocumentInformation = docInfo.DocumentInfo.ToDocumentInformation();

                groupWithDocuments.Documents.Add(document);
            }

            return groupWithDocuments;
        }

        /// <summary>
        /// The whole group, with its documents, is sent to the central server in one call to the
        /// agent client.
        /// </summary>
        private void SaveRemote(string logPrefix, GroupWithDocuments groupWithDocuments, SettingsModel settings)
        {
            log.Info(logPrefix + "Sending information to central server");
            ServiceData.TorderelAgentClient.SaveRemote(groupWithDocuments);
            log.Info("Done");
        }

        /// <summary>
        /// Saves in parent-to-child order because each child needs the Id that SaveOrUpdate gave
        /// its parent: first the group, then each document with GroupId set, then that document's
        /// information with DocumentId set. Any save that returns false throws, and the rest of the
        /// saving stops.
        /// </summary>
        private void SaveLocal(DocumentDao documentDao, string logPrefix, GroupWithDocuments groupWithDocuments)
        {
            if (!documentDao.SaveOrUpdate(groupWithDocuments.DocumentGroup))
            {
                log.Warn(logPrefix + "Failed to store document-group information");
                throw new System.Exception("Das Speichern der Informationen war nicht erfolgreich");
            }

            foreach (var document in groupWithDocuments.Documents)
            {
                // Reads the group Id after it has been saved. If the DAO left Id null, Value
                // throws InvalidOperationException.
                document.GroupId = groupWithDocuments.DocumentGroup.Id.Value;
                if (!documentDao.SaveOrUpdate(document))
                {
                    log.Warn(logPrefix + "Failed to store document information");
                    throw new System.Exception("Das Speichern der Informationen war nicht erfolgreich");
                }

                if (document.DocumentInformation != null)
                {
                    document.DocumentInformation.DocumentId = document.Id.Value;
                    if (!documentDao.SaveOrUpdate(document.DocumentInformation))
                    {
                        log.Warn(logPrefix + "Failed to store document information");
                        throw new System.Exception("Das Speichern der Informationen war nicht erfolgreich");
                    }
                }

                if (document.DocumentInformation != null)
                {
                    document.DocumentInformation.DocumentId = document.Id.Value;
                    if (!documentDao.SaveOrUpdate(document.DocumentInformation))
                    {
                        log.Warn(logPrefix + "Failed to store document information");
                        throw new System.Exception("Das Speichern der Informationen war nicht erfolgreich");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the one document to sign. It returns null when the data is empty, and null when
        /// the dialog is cancelled or closed with no selection. A single key with a single document
        /// is picked without asking. One key with three documents, or two keys with one document
        /// each, opens the dialog.
        /// </summary>
        private KeyValuePair<string, DocumentInfo>? SelectDocument(IDictionary<string, List<DocumentInfo>> documentData, Window dialogParent)
        {
            if (documentData?.Keys == null || documentData.Keys.Count == 0)
            {
                log.Debug("no data to choose from");
                return null;
            }

            if (documentData.Count == 1)
            {
                if (documentData.First().Value.Count == 1)
                {
                    log.Debug("only one document available - selection not necessary");
                    return new KeyValuePair<string, DocumentInfo>(documentData.First().Key, documentData.First().Value[0]);
                }
            }

            // When called from the signature worker, the method calls itself again on the UI
            // thread through the application Dispatcher. The repeated call runs the same checks
            // again and then creates the dialog on the thread that owns it.
            if (!Dispatcher.CheckAccess())
            {
                Func<IDictionary<string, List<DocumentInfo>>, Window, KeyValuePair<string, DocumentInfo>?> selectDocument = SelectDocument;
                return (KeyValuePair<string, DocumentInfo>?)Dispatcher.Invoke(selectDocument, documentData, dialogParent);
            }

            var dialog = new DocumentSelectDialog(documentData);
            if (dialogParent != null)
            {
                dialog.Owner = dialogParent;
            }

            var dialogResult = dialog.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value && dialog.SelectedItem.HasValue)
            {
                return dialog.SelectedItem;
            }

            log.Info("no sub-document selected");
            return null;
        }

        /// <summary>
        /// Uses the first registered converter whose CanConvert accepts the current extension and
        /// stops there, even when that converter returns null. A null result leaves the content and
        /// the extension unchanged. When no converter matches, nothing changes.
        /// </summary>
        private void Convert(KeyValuePair<string, DocumentInfo>? selectedDocument)
        {
            var extension = selectedDocument.Value.Value.FileExtension;
            foreach (var converter in ServiceData.DocumentConverters)
            {
                if (converter.CanConvert(extension))
                {
                    log.Debug("Converting document with " + converter.GetType().FullName);
                    var parameters = new Converter.ConvertParameters
                    {
                        ConvertFormQuery = UserDialogHelper.ConvertFormQuery,
                        ConvertToPdfA = ServiceData.Settings.ConvertToPdfA.Value
                    };

                    // DONT_CREATE flattens the form fields. ASK_USER passes null and leaves the
                    // choice to the user's query. Any other value keeps the fields.
                    switch (ServiceData.Settings.ConvertFormFields.Value)
                    {
                        case PdfFormConversionBehaviour.DONT_CREATE:
                            parameters.ConvertForms = false;
                            break;

                        case PdfFormConversionBehaviour.ASK_USER:
                            parameters.ConvertForms = null;
                            break;

                        default:
                            parameters.ConvertForms = true;
                            break;
                    }

                    var convertedData = converter.Convert(
                        selectedDocument.Value.Value.FileContent,
                        parameters);

                    if (convertedData != null)
                    {
                        // Changes the DocumentInfo in place. The new extension is what the later
                        // PDF checks test.
                        selectedDocument.Value.Value.FileContent = convertedData;
                        selectedDocument.Value.Value.FileExtension = converter.TargetExtension;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// validationResult is a flags value, and the checks are ordered by priority, so only the
        /// first matching flag picks the message. For example, VALIDATION_ERROR together with
        /// PDF_IS_LOCKED_BY_SIGNATURE reports the internal error. Any other flag that is set falls
        /// through to the final branch. Zero means the PDF is valid.
        /// </summary>
        private void HandleValidationResult(WorkflowData workflowData, ValidationFailureReason validationResult)
        {
            // Each branch throws, so the first matching flag ends the signature run, and the catch
            // in StartSignature puts the validation step message in front of it.
            if (validationResult.HasFlag(ValidationFailureReason.VALIDATION_ERROR))
            {
                throw new System.Exception("Fehler bei der Dokumentenvalidierung");
            }
            else if (validationResult.HasFlag(ValidationFailureReason.INVALID_PDF))
            {
                throw new System.Exception("Ungültiges PDF Dokument");
            }
            else if (validationResult.HasFlag(ValidationFailureReason.PDF_IS_ENCRYPTED))
            {
                throw new System.Exception("Das PDF Dokument ist verschlüsselt und kann nicht signiert werden.");
            }
            else if (validationResult.HasFlag(ValidationFailureReason.PDF_IS_WRITE_PROTECTED))
            {
                throw new System.Exception("Das PDF Dokument ist schreibgeschützt und kann nicht signiert werden.");
            }
            else if (validationResult.HasFlag(ValidationFailureReason.PDF_IS_LOCKED_BY_SIGNATURE))
            {
                throw new System.Exception("Das PDF Dokument ist durch eine Signatur gesperrt und kann nicht signiert werden.");
            }
            else if (validationResult > 0)
            {
                throw new System.Exception("Das PDF Dokument ist schreibgeschützt und kann nicht signiert werden.");
            }
        }
    }
}
