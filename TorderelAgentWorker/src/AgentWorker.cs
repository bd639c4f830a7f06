/*
 * Polls the LorreTix service and the TORDEREL DMS in a loop and moves the locally stored document
 * groups and documents through their states. The constructor performs the first login and sets the
 * pause rules for the worker mode. StartWork then runs passes until Stop is called. Each pass
 * re-authenticates and calls ProcessTokens, ProcessExpired, ProcessWorkflows, RemindWorkflows and
 * CleanUp in that order, with ProcessWorkflows writing finished PDFs, reports, comments and states
 * back into the DMS. Other threads shorten or end the pause through Update, TriggerUpdate and
 * Stop, which share the pending id lists and the updateTriggered and stopRequested flags with the
 * loop, while progress is published through Working and the events.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.helpers;
using DE.Zalritec.Torderel.CommonLib.Models.License;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.ConnectorUI;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TorderelConnectorService;
using TorderelConnectorService;
using TorderelConnectorService.Exceptions;
using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.TelbeLia.Api_v20;
using DE.Zalritec.Torderel.TelbeLia.Exceptions;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.Storage.Models;
using DocumentState = DE.Zalritec.Torderel.Storage.Models.DocumentState;
using TorderelAgentWorker.Support;
using License;
using DE.Zalritec.Torderel.Configuration.Models.Status;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TorderelAgentWorker
{
	/// <summary>
	/// Implements INotifyPropertyChanged only for Working, so bindings can follow whether a pass is
	/// currently running.
	/// </summary>
	public class AgentWorker: INotifyPropertyChanged
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AgentWorker));
        /// <summary>
        /// Groups whose Created time is at least this many days old are polled in ProcessWorkflows
        /// only on passes where CheckOlderDocuments is true.
        /// </summary>
        const int WF_OLD_THRESHOLD_DAYS = 2;
        /// <summary>
        /// Minimum number of minutes between passes that include the older groups; with 30, an
        /// older group is polled at most about once every 30 minutes even when passes run more
        /// often.
        /// </summary>
        const int WF_OLD_SKIP_INTERVAL_MIN = 30;
        /// <summary>
        /// Upper bound for a document's ErrorCount, taken from settings at construction; reaching
        /// it through failed workflows or repeated download or upload errors sets the document to
        /// ErrorAbort.
        /// </summary>
        private readonly int maxAgentErrorCount;


        /// <summary>
        /// Optional hook that the constructor calls when the first login fails; its return value
        /// decides whether the constructor throws.
        /// </summary>
        public Func<LoginService, bool> LoginRefreshCallback;

        /// <summary>
        /// Step size in milliseconds of both waiting loops, so stop requests and update signals are
        /// noticed within about half a second.
        /// </summary>
        const int SleepInterval = 500;

        private readonly DocumentDao _documentDao;
        private readonly LoginService loginService;
        private readonly LicenseService licenseService;
        private readonly TorderelConnector _torderelConnector;
        private readonly SettingsModel settings;

        private readonly RemindHelper remindHelper;

        /// <summary>
        /// Starts one day in the past, which is longer ago than WF_OLD_SKIP_INTERVAL_MIN, so the
        /// first ProcessWorkflows pass also includes the older groups.
        /// </summary>
        private DateTime lastOldCheck = DateTime.Now - TimeSpan.FromDays(1);

        /// <summary>
        /// Ids queued by Update from other threads, and _tokenIdsForUpdate is also the lock for
        /// both lists. The loop uses them only as a wake-up signal: any non-empty list ends the
        /// pause, and both are cleared at the start of the next pass.
        /// </summary>
        private readonly List<string> _tokenIdsForUpdate = new List<string>();
        private readonly List<string> _workflowIdsForUpdate = new List<string>();

        public event Action<Document, DocumentGroup> ProcessingFinished;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by TriggerUpdate from any thread and reset after each pass; while set, it ends the
        /// initial wait, and it ends the pause once minUpdateInterval has elapsed.
        /// </summary>
        private bool updateTriggered = false;
        /// <summary>
        /// Milliseconds a pause must already have lasted before updateTriggered may end it: 30000
        /// in agent-service mode, 0 otherwise.
        /// </summary>
        private readonly long minUpdateInterval;
        private bool _working = false;

        public event Action WorkStarted;
        public event Action WorkFinished;

        /// <summary>
        /// Receives a German user-facing text when authentication fails or a whole pass throws;
        /// errors caught per document or per group are not reported here.
        /// </summary>
        public event Action<string> WorkError;

        /// <summary>
        /// Setting this raises PropertyChanged with the name Working through CallerMemberName, even
        /// when the value does not change.
        /// </summary>
        public bool Working { 
            get => _working; 
            set 
            { 
                _working = value; 
                OnPropertyChanged(); // Calling the method that raises the event
            } 
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Check if there are any subscribers to the event
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
			
        /// <summary>
        /// Stores the dependencies and performs the first login. On failure, invalid credentials
        /// are deleted, otherwise the session is only logged out, and LoginRefreshCallback may try
        /// again. The constructor throws LorreTixLoginException unless the login ends successful or
        /// the callback returned false. So a failed login without a callback throws, a callback
        /// that returns true without a successful login throws, and a callback that returns false
        /// lets construction continue.
        /// </summary>
        public AgentWorker(SettingsModel settings, LicenseService licenseService,
                TorderelConnector torderelConnector,
                DocumentDao documentDao, LoginService loginService, AgentWorkerModeProvider agentWorkerModeProvider,
                Func<LoginService, bool> loginRefreshCallback = null)
        {

            // Becomes true only when a callback ran and returned false; it then suppresses the
            // exception below.
            var authFailed = false;
		
			Log.Info($"Initializing Worker {Constants.ApplicationVersion}");

            if (settings.AgentServiceEnabled)
            {
                Log.Info("Running in Agent-service mode, server: " + settings.AgentServiceHost);
            }
            else
            {
                Log.Info("Running in standard-mode");
            }

            this.settings = settings;
            this.loginService = loginService;
            this.licenseService = licenseService;
            
            _torderelConnector = torderelConnector;
            _documentDao = documentDao;

            LoginRefreshCallback = loginRefreshCallback;

            maxAgentErrorCount = settings.MaxAgentErrorCount.Value;

            var login = this.loginService.TryLogin();
            if (!login.LoginSuccess)
            {
                if (login.InvalidCredentials)
                {
                    Log.Info("removing invalid credentials");
                    this.loginService.LogoutAndDeleteCredentials();
                }
                else
                {
                    this.loginService.Logout();
                }

                if (LoginRefreshCallback != null)
                {
                    authFailed = !LoginRefreshCallback(this.loginService);
                }
            }

            // In desktop-agent mode the DAO is bound to the logged-in username, read after any
            // refresh callback has run.
            if(agentWorkerModeProvider.AgentWorkerMode == AgentWorkerMode.DESKTOP_AGENT)
            {
                _documentDao.LorreTixAccount = this.loginService.Username;
            }

            if (!this.loginService.IsLoginSuccessful && ! authFailed)
            {
                throw new LorreTixLoginException(LoginError.UnknownAccount);
            }
                    
            if(agentWorkerModeProvider.AgentWorkerMode == AgentWorkerMode.AGENT_SERVICE)
            {
                minUpdateInterval = 30000; // do not proceed with updates if the update before was less than 30 sec ago
            }
            else
            {
                minUpdateInterval = 0; 
            }
            // Built from the same settings; RemindWorkflows asks it for the remind or cancel
            // action of each open workflow group.
            remindHelper = new RemindHelper(settings);
        }

        /// <summary>
        /// Trigger update of a specific workflow. May be called from a separate thread.
        /// </summary>
        /// <param name="workflowId"></param>
        /// <param name="tokenId"></param>
        public void Update(string workflowId, string tokenId)
        {
            // Locking on _tokenIdsForUpdate guards both lists against the clearing at the start of
            // each pass in StartWork. A null tokenId is still queued, but a null workflowId is
            // not.
            lock (_tokenIdsForUpdate)
            {
                _tokenIdsForUpdate.Add(tokenId);
                if (workflowId != null)
                {
                    _workflowIdsForUpdate.Add(workflowId);
                }
            }
        }

        /// <summary>
        /// Wait initially - needs to be interruptable by new updates
        /// </summary>
        /// <param name="initialDelay"></param>
        private void DoInitialWait(long initialDelay = 0)
        {
            // Returns at once for a delay of zero or less, otherwise it always sleeps at least one
            // step. For initialDelay 1200 it sleeps at 0, 500 and 1000 ms elapsed and stops at
            // 1500, unless a stop or an update signal arrives first.
            long elapsed = 0;
            do
            {
                if(initialDelay <= 0){
                    break;
                }
                Thread.Sleep(SleepInterval);
                elapsed += SleepInterval;
            } while (!stopRequested && !updateTriggered && elapsed < initialDelay);
        }

        /// <summary>
        /// Start permanent work in an endless loop.
        /// </summary>
        /// <param name="initialDelay"></param>
        public void StartWork(long initialDelay = 0)
        {
            // Reset first so a worker that was stopped can be started again; afterwards only Stop
            // sets the flag.
            stopRequested = false;
            
            DoInitialWait(initialDelay);

            do
            {
                Log.Info("Working...");
                WorkStarted?.Invoke();
                Working = true;
                long pause = 0;
                try
                {
                    // Pending ids only serve as wake-up signals, so they are dropped here.
                    // Requests that arrive while the pass runs stay queued and end the following
                    // pause at its first check.
                    lock (_tokenIdsForUpdate)
                    {
                        _tokenIdsForUpdate.Clear();
                        _workflowIdsForUpdate.Clear();
                    }

                    // Clears the errors recorded through ContextHelper.PopulateCurrentContext on
                    // the previous pass, so the context holds only the errors of this pass.
                    CurrentContext.ClearErrors();
                    // If re-authentication fails, no processing step runs in this pass. The
                    // failure is reported through WorkError, and the loop still pauses and tries
                    // again.
                    var authResult = loginService.ReAuthenticate();
                    if (!authResult.LoginSuccess)
                    {
                        Log.Warn("Authentication failed: " + authResult.Message);
                        WorkError?.Invoke("Die Anmeldung bei FP Sign war nicht erfolgreich:\r\n" + authResult.Message);
                    }
                    else
                    {
                        _ = new LorreTixService(loginService);

                        // PROCESS MAIN Operations
                        ProcessTokens();

                        // ProcessTokens runs first, so documents whose workflow id was found in
                        // this pass have left the Sending state and are not marked as expired
                        // here.
                        ProcessExpired();

                        // Handles every document that now carries a workflow id, including the ids
                        // assigned by ProcessTokens earlier in this pass.
                        ProcessWorkflows();

                        RemindWorkflows();

                        // Runs last, after ProcessTokens and ProcessWorkflows have refreshed
                        // LastUpdate on the groups they handled, which is the value CleanUp
                        // compares against its cutoff.
                        CleanUp();
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the steps ends this pass but not the loop; it is logged,
                    // recorded in the current context and reported through WorkError.
                    Log.Error(e.Message, e);
                    ContextHelper.PopulateCurrentContext(e);
                    WorkError?.Invoke("Bei der Verarbeitung ist ein Fehler aufgetreten: " + e.Message);
                }

                Log.Info("Work done.");
                Working = false;
                // Cleared together with Working before the pause starts, so only TriggerUpdate
                // calls made from here on can shorten it.
                updateTriggered = false;
                WorkFinished?.Invoke();
                pause = 0;
                // Waits up to 600000 ms (ten minutes) in SleepInterval steps. The wait ends early
                // on a stop request, when either pending id list is non-empty, or when
                // updateTriggered is set and the pause is longer than minUpdateInterval. In
                // agent-service mode, a trigger after 5 s still waits until the pause reaches
                // 30500 ms; with 0 the wait ends at the next check.
                do
                {
                    Thread.Sleep(SleepInterval);
                    pause += SleepInterval;
                } while ((600000 > pause) && !(updateTriggered && (minUpdateInterval < pause)) &&
                    _tokenIdsForUpdate.Count == 0 && _workflowIdsForUpdate.Count == 0 && !stopRequested);
                
            } while (!stopRequested);
        }

        /// <summary>
        /// Read by both waiting loops and by the outer loop. It never interrupts a running pass,
        /// only the waits and further passes.
        /// </summary>
        private bool stopRequested = false;
        /// <summary>
        /// Stop after current work has finished.
        /// </summary>
        public void Stop()
        {
            stopRequested = true;
        }

        /// <summary>
        /// Check for expired tokens which are not signed yet.
        /// </summary>
        private void ProcessExpired()
        {
            // Marks as Expired those documents in groups without a workflow that are still Sending
            // after their group's token expiry has passed. It also sets the DMS error state,
            // unless a later group of the same account holds the same documents.
            Log.Debug("Checking for expired workflows");

            // Only groups that still lack a workflow are checked, because the token is all they
            // have and that token is what can expire.
            var documentGroups = _documentDao.ListDocGroupsWithoutLorreTixWorkflow();

            foreach (var dg in documentGroups)
            {
                var logPrefix = dg.LogPrefix;

                // token expired and document not signed (if document in group with different state, docgroup-processing continues):
                if (DateTime.Now.ToUniversalTime() > dg.LorreTixTokenExpiry.ToUniversalTime())
                {
                    // Both times are converted to UTC before comparing. Groups whose token has not
                    // expired skip to the save at the end of the loop.
                    Log.Warn($"{logPrefix}Token {dg.LorreTixToken} expired {dg.LorreTixTokenExpiry:dd.MM.yy hh:mm:ss}");

                    List<Document> docs = _documentDao.GetDocumentsForGroup(dg);
                    if (docs == null)
                    {
                        // A group without a document list is skipped and not saved in this pass.
                        continue;
                    }

                    // If no document of the group is still Sending, the group is skipped entirely
                    // and not saved.
                    if (!docs.Where(doc => doc.State == DocumentState.Sending).Any())
                    {
                        continue;
                    }

                    // check if the expired token results in follow-up workflows 
                    var hasFollowupWorkflows = false;
                    // A follow-up means a later group of the same account that holds exactly the
                    // same set of TORDEREL document ids. For example, {A,B} matches a later {B,A} but
                    // not {A}.
                    if (dg?.LorreTixAccount is not null)
                    {
                        // groups of the same account created after the current group
                        var groupsOfSameAccountCreatedAfter = _documentDao.ListAllDocumentGroupsAfter(dg);

                        // ids of the documents from the current group (the one with token/link)
                        List<string> docids = (from doc in docs select doc.TorderelDocumentId).OrderBy(t => t).ToList();

                        // candidates for the follow-up workflows: same account & 1 document-workflow & same documents
                        hasFollowupWorkflows =
                        (from dcs in groupsOfSameAccountCreatedAfter
                         where dcs.Documents.Count == docs.Count
                         where (from doc in dcs.Documents select doc.TorderelDocumentId).OrderBy(t => t).SequenceEqual(docids)
                         select dcs).Any();
                    }

                    if (hasFollowupWorkflows)
                    {
                        Log.Info("State not updated as follow-up documents were found");
                    }
                    
                    // Documents still waiting for their workflow id are marked as failed locally in
                    // every case; those with a workflow keep being followed. Only the DMS state
                    // update is held back when follow-ups exist.
                    foreach (var doc in docs.Where(doc => doc.State == DocumentState.Sending))
                    {
                        // Failed, StatusLastError and Expired are stored for each document before
                        // its DMS state is set.
                        doc.Failed = DateTime.Now;
                        doc.StatusLastError = "Token expired";
                        doc.State = DocumentState.Expired;
                        _documentDao.SaveOrUpdate(doc);

                        // usually follow-ups are processed subsequently, thus this state information might become obsolete soon again - avoid fluctuation in state updating
                        if (!hasFollowupWorkflows)
                        {
                            UpdateDocumentState(dg, doc, settings.DmsStatusSignatureError, settings.DmsStatusWorkflowError);
                        }
                    }

                    // The group is marked failed here and written by the save after this block.
                    dg.Failed = DateTime.Now;
                    dg.StatusLastError = "Token expired";
                }

                // Reached for every group that was not skipped, expired or not, so groups with a
                // valid token are written as well.
                _documentDao.SaveOrUpdate(dg);
            }
        }


        /// <summary>
        /// Asks the LorreTix service which workflows belong to the token of each group still
        /// lacking a workflow, stores the found ids on the documents and moves them to
        /// WaitOnCompletion. Errors are isolated per group: the message is stored on the group and
        /// the loop continues with the next group.
        /// </summary>
        private void ProcessTokens()
        {
            var documentGroups = _documentDao.ListDocGroupsWithoutLorreTixWorkflow();

            foreach (var dg in documentGroups)
            {
                string logPrefix = dg.LogPrefix;

                Log.Debug(logPrefix+" processing document group "+dg.Id);

                dg.LastUpdate = DateTime.Now;

                try
                {
                    Log.Info($"{logPrefix}Checking token {dg.LorreTixToken}");
                    // May return null; each use below checks for that with ?. before reading the
                    // result.
                    var workflowInformations = GetWorkflowInformations(dg.LorreTixToken);                    

                    // avoid updates of null-signature-link
                    if( dg.LorreTixGroupId == null && workflowInformations?.GroupId != null)
                    {
                        // The group id is filled only once; a later lookup never overwrites an
                        // existing id.
                        dg.LorreTixGroupId = workflowInformations.GroupId;
                    }

                    if (workflowInformations?.Workflows != null && workflowInformations.Workflows.Count > 0)
                    {

                        List<Document> docs = _documentDao.GetDocumentsForGroup(dg);

                        // Having no documents is only logged; the group is still saved with its
                        // new LastUpdate.
                        if (docs == null || docs.Count == 0)
                        {
                            Log.Warn($"{logPrefix}No documents found for {dg.Id}");
                        }
                        else if (docs.Count == 1 && workflowInformations.Workflows.Count == 1)
                        {
                            // FIRST CASE: for normal workflows - 1 document 1 signatureLink => direct setting of workflowId
                            Log.Info($"{logPrefix}Found workflow for token {dg.LorreTixToken}: " +
                                    workflowInformations.Workflows[0].WorkflowId);
                            // With exactly one document and one workflow the pairing is
                            // unambiguous, so neither the tag nor the status is checked here.
                            docs[0].LorreTixWorkflowId = workflowInformations.Workflows[0].WorkflowId;
                            docs[0].State = DocumentState.WaitOnCompletion;

                            _documentDao.SaveOrUpdate(docs[0]);
                        }
                        else
                        {
                            // SECOND CASE : 1 SignatureLink + more Documents - to be tagged
                            foreach (var doc in docs)
                            {
                                // Documents that already have a workflow id keep it, so repeated
                                // passes only fill the ids that are missing.
                                if (!string.IsNullOrEmpty(doc.LorreTixWorkflowId))
                                {
                                    Log.Debug(doc.LogPrefix + "skipping workflowId detection as already present");
                                    continue;
                                }

                                // find out workflow-id
                                var matchingWorkFlow = workflowInformations.Workflows
                                        .Where(wi => wi.Status != "Created")
                                        .Where(wi => wi.CustomerIdentifier == doc.LorreTixTag)
                                        .FirstOrDefault();
                                
                                // Matching ignores workflows with status Created and takes the
                                // first workflow whose CustomerIdentifier equals the document's
                                // LorreTixTag. With tags t1 and t2 and workflows (Created,t1),
                                // (Processing,t1) and (Processing,t2), t1 gets the second workflow
                                // and t2 the third. A document without a match keeps its state and
                                // only gets an error message.
                                if (matchingWorkFlow == null || string.IsNullOrEmpty(matchingWorkFlow.WorkflowId))
                                {
                                    Log.Warn($"{doc.LogPrefix}No workflow id found");
                                    doc.StatusLastError = "No workflow id found";

                                    _documentDao.SaveOrUpdate(doc);
                                    continue;
                                }

                                // setting the workflowId
                                doc.LorreTixWorkflowId = matchingWorkFlow.WorkflowId;
                                doc.State = DocumentState.WaitOnCompletion;

                                _documentDao.SaveOrUpdate(doc);
                            }


                        }
                    }

                    // Saved only after all documents have been handled; if an exception occurs,
                    // the catch block saves the group with the error message instead.
                    dg.LastUpdate = DateTime.Now;
                    _documentDao.SaveOrUpdate(dg);
                }
                catch (Exception e)
                {
                    Log.Warn($"{logPrefix}Error processing token: {e.Message}", e);
                    // Saving the error is guarded as well, so a storage failure is only logged and
                    // the loop continues with the remaining groups.
                    try
                    {
                        dg.StatusLastError = e.Message;
                        dg.LastUpdate = DateTime.Now;
                        _documentDao.SaveOrUpdate(dg);
                    }
                    catch (Exception e1)
                    {
                        Log.Warn($"{logPrefix}could not update stored data: {e1.Message}", e1);
                    }
                    ContextHelper.PopulateCurrentContext(e);
                }
            }
        }

        /// <summary>
        /// True when at least WF_OLD_SKIP_INTERVAL_MIN minutes have passed since the last pass that
        /// included older groups. A check at minute 0 makes it true again from minute 30.
        /// </summary>
        bool CheckOlderDocuments
        {
            get
            {
                return lastOldCheck.AddMinutes(WF_OLD_SKIP_INTERVAL_MIN) <= DateTime.Now;
            }
        }

        /// <summary>
        /// Called once per ProcessWorkflows pass that includes older groups, which starts the next
        /// interval.
        /// </summary>
        void OlderDocumentsChecked() {
            lastOldCheck = DateTime.Now;
        }

        /// <summary>
        /// Polls the workflow state for each document of each open group and maps it to a local
        /// state. For finished workflows it downloads the signed PDF and writes it into the DMS,
        /// followed by reports, comments, DMS state, optional deletion in LorreTix and the
        /// ProcessingFinished event. Exceptions are caught per document and turned into local
        /// states, so one document does not stop the others.
        /// </summary>
        private void ProcessWorkflows()
        {
            Log.Debug("Checking TORDEREL System availability");
            var dmsInfo = _torderelConnector.GetDmsInformation();
            // If either connection is down, nothing is polled in this pass, so no document changes
            // state while the DMS cannot take results.
            if (!dmsInfo.TorderelConnectAvailable)
            {
                Log.Warn("Connection to DATEVconnect is unavailable");
                return;
            }

            if (!dmsInfo.TorderelDmsConnectAvailable)
            {
                Log.Warn("Connection to TORDEREL Dokumentenmanagement is unavailable");
                return;
            }

            // Read once so every group in this pass sees the same decision; the interval restarts
            // before the loop begins.
            bool checkOlder = CheckOlderDocuments;
            if (checkOlder)
            {
                OlderDocumentsChecked();
            }

            var openWorkflows = _documentDao.ListOpenWorkflows();

            foreach (var dg in openWorkflows)
            {
                // Groups at least WF_OLD_THRESHOLD_DAYS old are skipped without a save unless this
                // pass includes older groups. A group created three days ago is therefore polled
                // about every 30 minutes, while a newer one is polled on every pass.
                if ((DateTime.Now - dg.Created).TotalDays >= WF_OLD_THRESHOLD_DAYS && !checkOlder)
                {
                    Log.Info(dg.LogPrefix+"Skipping older workflow-group - it will be checked again later");
                    continue;
                }
                
                dg.LastUpdate = DateTime.Now;
                
                var documents = _documentDao.GetDocumentsForGroup(dg);
                
                foreach (var doc in documents)
                {
                    var logPrefix = doc.LogPrefix;

                    try
                    {
                        // Quick checks ...
                        // Skip documents which currently have "non-changeable" state
                        if (doc.State.IsFinished())
                        {
                            // Documents in a finished state are not polled again; IsFinished
                            // decides which states count as finished.
                            Log.Debug(doc.LogPrefix + "Skipping state " + doc.State);
                            continue;
                        }

                        // Skip documents without a workflow-id
                        if (string.IsNullOrEmpty(doc.LorreTixWorkflowId))
                        {
                            Log.Debug(doc.LogPrefix + "Skipping document without workflow-id " + doc.Id);
                            continue;
                        }

                        Log.Info($"{logPrefix}Checking workflow {doc.LorreTixWorkflowId}");
                        doc.LastUpdate = DateTime.Now;

                        // Null means no state could be read. The document becomes Error, and the
                        // check at the end of this block then sets the DMS error state.
                        var wfStatus = GetWorkflowInformation(doc.LorreTixWorkflowId);
                        if (wfStatus == null)
                        {
                            Log.Warn($"{logPrefix}Could not determine state");
                            doc.State = DocumentState.Error;
                            doc.StatusLastError = "Could not determine state";
                            _documentDao.SaveOrUpdate(doc);
                        }
                        else
                        {
                            // Waiting and running states reset ErrorCount, so only failures
                            // without a running state in between add up towards
                            // maxAgentErrorCount. A state not listed here leaves the document as
                            // it is, apart from LastUpdate, which is still saved.
                            switch (wfStatus)
                            {
                                case WorkflowState.Created:
                                case WorkflowState.WaitingForInput:
                                case WorkflowState.WaitingForExternalTan:
                                case WorkflowState.WrongExternalTan:
                                case WorkflowState.Suspended:
                                case WorkflowState.Paused:
                                case WorkflowState.Processing:
                                    Log.Info($"{logPrefix}Workflow-state is {wfStatus} nothing to do");
                                    doc.State = DocumentState.WaitOnCompletion;
                                    doc.ErrorCount = 0;
                                    break;

                                // Cancelled and Dismissed both end as Error, which leads to the
                                // DMS error state through the check after the download block.
                                case WorkflowState.Cancelled:
                                case WorkflowState.Dismissed:
                                    Log.Warn($"{logPrefix}Workflow was cancelled");
                                    doc.ErrorCount = 0;
                                    doc.State = DocumentState.Error;
                                    doc.Failed = DateTime.Now;
                                    doc.StatusLastError = "Workflow wurde abgebrochen";
                                    break;

                                case WorkflowState.Rejected:
                                    Log.Warn($"{logPrefix}Workflow was rejected");
                                    doc.ErrorCount = 0;
                                    doc.State = DocumentState.Rejected;
                                    doc.Failed = DateTime.Now;
                                    doc.StatusLastError = "Workflow wurde abgelehnt";
                                    break;

                                // The state stays unchanged until the limit is reached. With
                                // maxAgentErrorCount 3 and ErrorCount 2, this result raises the
                                // count to 3 and sets ErrorAbort.
                                case WorkflowState.Failed:
                                    Log.Warn($"{logPrefix}Workflow failed");
                                    doc.StatusLastError = "In FP Sign ist ein Fehler aufgetreten";
                                    doc.ErrorCount++;
                                    if (doc.ErrorCount >= maxAgentErrorCount)
                                    {
                                        Log.Warn($"Aborting document processing after {doc.ErrorCount} previous errors");
                                        doc.State = DocumentState.ErrorAbort;
                                        doc.Failed = DateTime.Now;
                                    }
                                    break;

                                case WorkflowState.Finished:
                                    Log.Info(doc.LogPrefix + "document is finished");
                                    // ErrorCount is reset only on the first move into ReadyForDownload.
                                    // If a later download or upload fails, the catch block
                                    // increments it while the state stays ReadyForDownload. That keeps
                                    // the count growing across passes until maxAgentErrorCount
                                    // aborts the document.
                                    if (doc.State != DocumentState.ReadyForDownload)
                                    {
                                        doc.ErrorCount = 0;
                                    }
                                    doc.State = DocumentState.ReadyForDownload;
                                    doc.Failed = null;
                                    doc.StatusLastError = ""; // reset last error information after successful completion
                                    break;

                            }
                            
                            _documentDao.SaveOrUpdate(doc);
                        }

                        // A rejected document gets the rejection state in the DMS and, if enabled,
                        // the workflow comments, but no download.
                        if (doc.State == DocumentState.Rejected)
                        {
                            Log.Info($"{logPrefix}Handling rejection");
                            UpdateDocumentState(dg, doc, settings.DmsStatusSignatureError, settings.DmsStatusWorkflowRejected); 
                            DownloadAndUpdateCommentsForWorkflow(dg, doc);
                        }
                        
                        if (doc.State == DocumentState.ReadyForDownload)
                        {
                            Log.Info($"{logPrefix}Downloading document from FP Sign");

                            // The target name starts as the stored document name and is replaced
                            // by the name currently selected in the DMS when one is returned.
                            var docName = doc.DocumentName;

                            bool newVersion = false;
                            DocumentInfo updateCandidate = null;

                            bool keepSourceFilename = true;
                            if (keepSourceFilename)
                            {
                                try
                                {
                                    // Looks up the DMS entry by document and structure item id;
                                    // the two catch blocks below decide what happens when that
                                    // entry no longer exists.
                                    string currentFile = GetDmsFilename(doc);

                                    if (keepSourceFilename && currentFile != null)
                                    {
                                        docName = currentFile;
                                    }
                                }
                                catch (NotFoundByTorderelException e1)
                                {
                                    Log.Debug(e1);
                                    // This is rethrown as NO_DATA so the catch
                                    // below sets DeletedInDms.
                                    throw new TorderelDocumentException(TorderelDocumentException.TorderelDocumentExceptionReason.NO_DATA, ErrorContext.TORDEREL_DMS_NO_DATA);
                                }
                                catch (DocumentNotFoundException e2)
                                {
                                    // The DMS entry is missing. If alternative search is enabled,
                                    // another DMS document is searched for as the upload target.
                                    // If none is found, the file is uploaded as new when allowed;
                                    // otherwise the document is treated as deleted in the DMS.
                                    Log.Debug(e2);
                                    Log.Info($"Checking if containing document can be found in DMS");
                                    if(settings.DmsUseAlternativeFileSearch.Value)
                                    {
                                        updateCandidate = TryToIdentifyOriginalFile(doc);
                                    }

                                    if(updateCandidate != null)
                                    {
                                        Log.Info($"Found document to replace");
                                    }
                                    else if (settings.UploadNewIfDmsDocumentIsMissing)
                                    {
                                        docName = doc.DocumentName;
                                        newVersion = true;
                                    }
                                    else
                                    {
                                        throw new TorderelDocumentException(TorderelDocumentException.TorderelDocumentExceptionReason.NO_DATA, ErrorContext.TORDEREL_DMS_NO_DATA);
                                    }
                                }
                                
                            }

                            // The download is a PDF, so any other extension is replaced:
                            // Vertrag.docx becomes Vertrag.pdf. The check ignores case, so
                            // Scan.PDF keeps its name.
                            if (!docName.ToLowerInvariant().EndsWith(".pdf"))
                            {
                                docName = FilenameUtils.ReplaceExtension(docName, ".pdf");
                            }

                            Log.Info($"{logPrefix}filename: {docName}");

                            byte[] document = null,
                                report = null;
                            
                            // Report names derive from the final file name without its extension,
                            // for example Vertrag - Report; GetUnusedReportName adds the .pdf
                            // ending later.
                            var reportName = Path.GetFileNameWithoutExtension(docName) + " - Report";
                            byte[] bindingReport = null;
                            var bindingReportName = Path.GetFileNameWithoutExtension(docName) + " - Verifikationsbericht";

                            // Not caught here: a failed download reaches the catch block below,
                            // which counts it as an error of a ReadyForDownload document.
                            document = DownloadDocument(doc.LorreTixWorkflowId);

                            // Reports are fetched only when the DMS is installed, because they are
                            // stored there as additional documents. A report whose download
                            // returns null is simply left out.
                            if (dmsInfo.DmsInstalled)
                            {
                                if (settings.DownloadWorkflowReport.Value)
                                {
                                    reportName = GetUnusedReportName(doc.TorderelDocumentId, reportName);
                                    Log.Info($"Report will be saved as {reportName}");
                                    report = TryDownloadReport(doc.LorreTixWorkflowId);
                                }
                                
                                if (settings.DownloadVerificationReport.Value)
                                {
                                    bindingReportName = GetUnusedReportName(doc.TorderelDocumentId, bindingReportName);
                                    Log.Info($"Verification report will be saved as {bindingReportName}");
                                    bindingReport = TryDownloadVerificationReport(doc.LorreTixWorkflowId);
                                }
                            }
                            else
                            {
                                if (settings.DownloadWorkflowReport.Value || settings.DownloadVerificationReport.Value)
                                {
                                    Log.Info("No support for adding reports as TORDEREL DMS is not installed");
                                }
                            }

                            Log.Info($"{logPrefix}Uploading document to TORDEREL");
                            bool dmsUploadSuccess;

                            // There are three upload targets: a new DMS document when the original
                            // is missing and new uploads are allowed, the document found by the
                            // alternative search, or the original DMS document.
                            if (newVersion && dmsInfo.DmsInstalled)
                            {
                                Log.Info("Uploading file as new document");
                                dmsUploadSuccess = _torderelConnector.TryAddNewDocument(doc.TorderelDocumentId, document, docName);
                            }
                            else if(updateCandidate != null)
                            {
                                dmsUploadSuccess = _torderelConnector.UpdateDocument(updateCandidate.Id, updateCandidate.StructureItemId, docName, document);
                            }
                            else
                            {
                                dmsUploadSuccess = _torderelConnector.UpdateDocument(doc.TorderelDocumentId, doc.TorderelStructureItemId, docName, document);
                            }

                            // Complete is stored as soon as the DMS accepts the PDF; the steps
                            // after this only add reports, comments and states around the uploaded
                            // file.
                            if (dmsUploadSuccess)
                            {
                                Log.Info($"{logPrefix}TORDEREL upload successful - Document processing finished");
                                doc.StatusLastError = "";
                                doc.State = DocumentState.Complete;

                                _documentDao.SaveOrUpdate(doc);
                            }
                            else
                            {
                                Log.Info($"{logPrefix}TORDEREL upload failed");
                                doc.StatusLastError = "Upload in TORDEREL DMS fehlgeschlagen";
                                doc.State = DocumentState.Error;

                                _documentDao.SaveOrUpdate(doc);
                                UpdateDocumentState(dg, doc, settings.DmsStatusSignatureError, settings.DmsStatusWorkflowError); 
                                // continue skips the Error check at the end of the block, which
                                // would otherwise set the same DMS error state a second time.
                                continue;
                            }

                            AddReports(doc, logPrefix, report, reportName, bindingReport, bindingReportName);

                            DownloadAndUpdateCommentsForWorkflow(dg, doc);
                            UpdateDocumentState(dg, doc, settings.DmsStatusSignatureFinished, settings.DmsStatusWorkflowFinished); 

                            DeleteInLorreTixIfRequired(dg, doc, logPrefix);

                            // Subscribers are notified only for documents that reached Complete in
                            // this pass.
                            ProcessingFinished?.Invoke(doc, dg);
                        }
                        
                        // Auswertung value Ergebnis
                        if (doc.State == DocumentState.Error)
                        {
                            Log.Info("Marking document as failed");
                            UpdateDocumentState(dg, doc, settings.DmsStatusSignatureError, settings.DmsStatusWorkflowError); 
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warn($"{logPrefix}Error processing document: {e.Message}", e);
                        try
                        {
                            dg.StatusLastError = e.Message;
                            doc.StatusLastError = e.Message;

                            // Each TORDEREL failure reason maps to its own document state. Any reason
                            // not listed becomes Aborted.
                            if (e is TorderelDocumentException documentException)
                            {
                                if (documentException.Reason == TorderelDocumentException.TorderelDocumentExceptionReason.CHECKED_OUT)
                                {
                                    doc.State = DocumentState.CheckedOut;
                                }
                                else if (documentException.Reason == TorderelDocumentException.TorderelDocumentExceptionReason.READONLY)
                                {
                                    doc.State = DocumentState.ReadOnly;
                                }
                                else if (documentException.Reason == TorderelDocumentException.TorderelDocumentExceptionReason.PDF_NOT_ACCESSIBLE)
                                {
                                    doc.State = DocumentState.ChangedInDms;
                                    ContextHelper.PopulateCurrentContext(e);
                                }
                                else if (documentException.Reason == TorderelDocumentException.TorderelDocumentExceptionReason.DOCUMENT_TOO_BIG)
                                {
                                    doc.State = DocumentState.ChangedInDms;
                                    ContextHelper.PopulateCurrentContext(e);
                                }
                                else if (documentException.Reason == TorderelDocumentException.TorderelDocumentExceptionReason.NO_DATA)
                                {
                                    doc.State = DocumentState.DeletedInDms;
                                    ContextHelper.PopulateCurrentContext(e);
                                }
                                else
                                {
                                    doc.State = DocumentState.Aborted;
                                    ContextHelper.PopulateCurrentContext(e);
                                }
                            }
                            else if (doc.State == DocumentState.ReadyForDownload)
                            {
                                // Other exceptions while downloading or uploading are counted, and
                                // the document stays ReadyForDownload, so later passes try again
                                // until maxAgentErrorCount is reached.
                                doc.ErrorCount++;
                                Log.Warn($"Document download failed {doc.ErrorCount} times");
                                if (doc.ErrorCount >= maxAgentErrorCount)
                                {
                                    Log.Warn($"Aborting document processing after {doc.ErrorCount} previous errors");
                                    doc.State = DocumentState.ErrorAbort;
                                    doc.Failed = DateTime.Now;
                                }
                            }
                            else
                            {
                                // Exceptions in any other state, for example while polling the
                                // workflow or after the document reached Complete, set the
                                // document to Aborted.
                                doc.State = DocumentState.Aborted;
                            }
                            
                            // The group's error message set above is written later with the group,
                            // after all of its documents.
                            _documentDao.SaveOrUpdate(doc);
                        }
                        catch (Exception e1)
                        {
                            Log.Error("Could not update document: " + e1.Message, e1);
                        }
                    }
                }

                // Each polled group is saved with the LastUpdate set at its start and with the
                // last error message from its documents; skipped older groups are not saved.
                _documentDao.SaveOrUpdate(dg);
            }
        }


        /// <summary>
        /// Copies the workflow comments into the DMS document, but only for workflow jobs and only
        /// when the feature is licensed and enabled in settings. Each non-null comment becomes one
        /// entry: a bracketed header with last name, first name and timestamp, then a line break
        /// and the comment text. A null or empty comment list adds nothing.
        /// </summary>
        private void DownloadAndUpdateCommentsForWorkflow(DocumentGroup dg, Document doc)
        {
            if (dg.JobType != JobType.Workflow)
            {
                Log.Debug("Skipping comment download for non-workflow document");
                return;
            }

            if (!licenseService.Features.ExtendedWfInformation.IsLicensed)
            {
                Log.Info($"comments download not licensed");
                return;
            }

            if (!settings.DownloadWorkflowComments.Value)
            {
                Log.Info($"comments download not enabled");
                return;
            }

            Log.Info($"Downloading workflow comments for document {doc.Id}");
            var comments = TryGetComments(doc.LorreTixWorkflowId);

            if (comments != null && comments.Any())
            {
                var commentLines = comments.Where(x => x != null).Select(x => $"[{x.LastName}, {x.FirstName} - {x.Timestamp} - via FP Sign]\r\n{x.Comment}").ToArray();

                Log.Info($"Adding comment to TORDEREL document {doc.TorderelDocumentId}:\r\n{string.Join("\r\n", commentLines)}");
                _torderelConnector.TryAddComment(doc.TorderelDocumentId, commentLines, settings.ShowWorkflowCommentsOnDocumentOpen.Value);
            }
        }

        /// <summary>
        /// Find a "Ausgang" (or similar) document.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private DocumentInfo TryToIdentifyOriginalFile(Document doc)
        {
            // Combines the locally stored document information with the DMS entries of the same
            // TORDEREL document id and lets DocumentCandidateIdentifier choose the target. Any
            // exception returns null, which sends the caller to a new upload or to the
            // deleted-in-DMS path.
            Log.Info("Trying to identify the original file");
            try
            {
                var documentInfo = _documentDao.GetDocumentInformation(doc.Id.Value);
                var candidates = _torderelConnector.GetDocumentInfos(doc.TorderelDocumentId, true);

                return DocumentCandidateIdentifier.IdentifyCandidate(documentInfo, candidates);
            }
            catch (Exception e)
            {
                Log.Warn(e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Chooses the DMS state text by job type: signature jobs get signatureState, workflow jobs
        /// get workflowState, and other job types get no DMS update. TryUpdateDocumentStateInDms
        /// absorbs failures, so callers always continue.
        /// </summary>
        private void UpdateDocumentState(DocumentGroup dg, Document doc, string signatureState, string workflowState)
        {
            switch (dg.JobType)
            {
                case JobType.Signature:
                    TryUpdateDocumentStateInDms(doc, signatureState);
                    break;

                case JobType.Workflow:
                    TryUpdateDocumentStateInDms(doc, workflowState);
                    break;
            }
        }

        private string GetDmsFilename(Document doc)
        {
            Log.Debug("Getting current filename from DMS");
            // Only the first returned entry is used; an empty result returns null, and the caller
            // then keeps the stored document name.
            var torderelDocInfo = _torderelConnector.GetDocumentInfo(doc.TorderelDocumentId, doc.TorderelStructureItemId, false);
            var torderelDocumentToUpdate = torderelDocInfo.FirstOrDefault();
            return torderelDocumentToUpdate?.SelectedFilename;
        }

        private void DeleteInLorreTixIfRequired(DocumentGroup dg, Document doc, string logPrefix)
        {
        
            // Signature jobs are always deleted in FP Sign. Workflow jobs are deleted only if
            // LorreTixDeleteAfterWorkflow is set. A failed deletion is logged and leaves
            // DeletedInLorreTix unset.
            bool deleteDocRequired= dg.JobType == JobType.Signature || settings.LorreTixDeleteAfterWorkflow.Value;
            Log.Debug($"{logPrefix}deletionRequired: {deleteDocRequired}");
            if (deleteDocRequired)
            {
                try
                {
                    Log.Info($"{logPrefix} Deleting {dg.JobType} with id {doc.LorreTixWorkflowId}");
                    DeleteWorkflow(doc.LorreTixWorkflowId);
                    doc.DeletedInLorreTix = true;
                    _documentDao.SaveOrUpdate(doc);
                }
                catch (Exception e1)
                {
                    Log.Warn($"{logPrefix} Deletion failed: {e1.Message}", e1);
                }
            }
        }

        /// <summary>
        /// Each report that was downloaded is added as a new document to the same DMS document id;
        /// a null array is skipped.
        /// </summary>
        private void AddReports(Document doc, string logPrefix, byte[] reportRaw, string reportName, byte[] verificationReportRaw, string verificationReportName)
        {
            if (reportRaw != null)
            {
                Log.Info($"{logPrefix} uploading workflow-report {reportName} to TORDEREL document {doc.TorderelDocumentId}");
                _torderelConnector.TryAddNewDocument(doc.TorderelDocumentId, reportRaw, reportName);
            }

            if (verificationReportRaw != null)
            {
                Log.Info($"{logPrefix} uploading verification-report {verificationReportName} to TORDEREL document {doc.TorderelDocumentId}");
                _torderelConnector.TryAddNewDocument(doc.TorderelDocumentId, verificationReportRaw, verificationReportName);
            }
        }


        /// <summary>
        /// Deletes local document groups whose LastUpdate is older than CleanupAfterDays, and does
        /// nothing when that setting has no value. Any exception ends the cleanup for the rest of
        /// this pass and is only logged.
        /// </summary>
        internal void CleanUp()
        {
            Log.Debug("Cleaning up");
            if (!settings.CleanupAfterDays.HasValue)
            {
                Log.Info("Cleanup not configured");
                return;
            }

            var days = settings.CleanupAfterDays.Value;

            try 
            {
                var docGroups = _documentDao.ListAllDocumentGroups();

                foreach(var dg in docGroups)
                {
                    var lastUpdate = dg.LastUpdate ;
                    // The cutoff is computed for each group. With 30 days, a group last updated 31
                    // days ago is deleted, and one updated 29 days ago is kept.
                    var cutoff = DateTime.Now.AddDays(-days);

                    bool delete = lastUpdate < cutoff;

                    Log.Debug($"{lastUpdate} < {cutoff} = {delete}");
                    
                    // must not be skipped as the evaluation of cleanup is state-dependant
                    if (delete) 
                    {
                        // mark cancelled/Expired if required
                        DocumentUtil.EvaluateGroupState(_documentDao.GetDocumentsForGroup(dg));

                        Log.Debug($"Cleaning up old document group {dg.Id}");
                        _documentDao.Delete(dg);
                    }           
                }
            }
            catch (Exception e)
            {
                Log.Warn("Cleanup failed: " + e.Message, e);
            }
        }

        /// <summary>
        /// Sends reminders for open workflow groups and cancels the groups that RemindHelper marks
        /// for cancellation, but only when the reminder feature is licensed and enabled. All groups
        /// are classified first, then all cancellations run, then all reminders.
        /// </summary>
        internal void RemindWorkflows()
        {
            Log.Debug("RemindWorkflows()");    

            Log.Debug("Reminder.IsLicensed: " + licenseService?.Features?.Reminder?.IsLicensed);   
            if (!licenseService.Features.Reminder.IsLicensed)
            {
                Log.Info("Reminder not licensed");
                return;
            }

            Log.Debug("settings.ReminderEnabled: " + settings.ReminderEnabled);   
            if (!settings.ReminderEnabled.Value)
            {
                Log.Info("Reminder not enabled");
                return;
            }

            var openGroups = _documentDao.ListOpenWorkflows();  
            var groupsToRemind = new List<GroupWithDocuments>();        
            var groupsToCancel = new List<GroupWithDocuments>();     
            if (openGroups == null || openGroups.Count == 0)
            {
                Log.Debug("No document groups to remind");
                return;
            }

            // clean up open workflows
            for (var i = openGroups.Count -1; i >=0; i--)
            {
                // Only workflow jobs are classified; groups of other job types are neither
                // reminded nor cancelled.
                if (openGroups[i].JobType != JobType.Workflow)
                {
                    Log.Debug($"DocumentGroup {openGroups[i].Id} is not a workflow - skipping");
                    continue;
                }

                var group = openGroups[i];
                var documentGroup = _documentDao.PopulateDocumentsV2(group);
                // Actions other than Remind and Cancel keep the group out of both lists.
                var action = remindHelper.GetRemindAction(documentGroup);

                if(action == RemindHelper.RemindAction.Remind)
                {
                    // The values computed here are only logged; the decision itself comes from
                    // RemindHelper.
                    var last = group.LastRemind != null ? group.LastRemind.GetValueOrDefault() : group.Created; 
                    var remindCount = group.RemindCount.GetValueOrDefault();
                    Log.Debug($"DocumentGroup {group.Id}, remindCount: {remindCount}, lastRemind: {last}");

                    groupsToRemind.Add(documentGroup);
                }
                else if (action == RemindHelper.RemindAction.Cancel)
                {
                    Log.Debug($"DocumentGroup {group.Id} will be cancelled");
                    groupsToCancel.Add(documentGroup);
                }
            }

            if (groupsToCancel.Count > 0)
            {
                Log.Info($"Cancelling {groupsToCancel.Count} workflows after reaching max remind count");
            }
            // Cancelled groups are marked as deleted in LorreTix and CancelledAfterRemind even when
            // TryCancelWorkflows returns false.
            foreach (var groupToCancel in groupsToCancel)
            {
                TryCancelWorkflows(groupToCancel);
                
                var group = groupToCancel.DocumentGroup;
                // Failure times are set on the group and on each document. Only workflow groups
                // reach this point, so UpdateDocumentState applies DmsStatusWorkflowAborted.
                group.Failed = DateTime.Now;
                foreach (var document in groupToCancel.Documents)
                {
                    document.Failed = DateTime.Now;
                    document.DeletedInLorreTix = true;
                    // The message states the configured remind count, not the group's own
                    // RemindCount.
                    document.StatusLastError = $"Abgebrochen nach {settings.RemindCount} Erinnerungen";
                    document.State = DocumentState.CancelledAfterRemind;
                    _documentDao.SaveOrUpdate(document);

                    UpdateDocumentState(group, document, settings.DmsStatusWorkflowRejected, settings.DmsStatusWorkflowAborted); 
                }
                _documentDao.SaveOrUpdate(groupToCancel);
            }

            if (groupsToRemind.Count > 0)
            {
                Log.Info($"Reminding {groupsToRemind.Count} workflows");
            }
            foreach (var documentGroupWithDocuments in groupsToRemind)
            {
                // Only the first document's workflow is checked and reminded on behalf of the
                // whole group.
                var document = documentGroupWithDocuments.Documents[0];
                try
                {
                    // to preven reminders in case of (automatically) rejected documents (i.e. wrong pdf)
                    var state = GetWorkflowInformation(document.LorreTixWorkflowId);
                    // Only WaitingForInput is reminded; any other state skips the group without
                    // changing RemindCount. A null state ends in the catch below, which logs it
                    // and skips the group as well.
                    if(state.Value != WorkflowState.WaitingForInput)
                    {
                        Log.Info($"State of Workflow {document.LorreTixWorkflowId}: {state.Value} - not supported for remind action");
                        continue;
                    }

                    Log.Info($"Triggering reminder of Workflow {document.LorreTixWorkflowId}");
                    RemindWorkflow(document.LorreTixWorkflowId);
                    document.LastUpdate = DateTime.Now;
                    _documentDao.SaveOrUpdate(document);

                    documentGroupWithDocuments.DocumentGroup.LastRemind = DateTime.Now;
                    // RemindCount counts from 0 when unset, so the first reminder stores 1;
                    // LastRemind and the count are saved together with the group.
                    documentGroupWithDocuments.DocumentGroup.RemindCount = (documentGroupWithDocuments.DocumentGroup.RemindCount ?? 0) + 1;
                    _documentDao.SaveOrUpdate(documentGroupWithDocuments);
                }
                catch (Exception e)
                {
                    Log.Warn($"Error processing reminder: {e.Message}", e);
                }
            }
        }

        /// <summary>
        /// Returns reportName with .pdf appended, or with the first free counter suffix, compared
        /// without regard to case against the file names of the DMS document. If X - Report.pdf and
        /// x - report (1).pdf exist, the result is X - Report (2).pdf.
        /// </summary>
        private string GetUnusedReportName(string torderelDocumentId, string reportName)
        {
            string reportNameTmp = reportName + ".pdf";

            string[] existingFiles = _torderelConnector.GetFilenames(torderelDocumentId);
            bool exists = existingFiles.Where(fn => String.Compare(fn, reportNameTmp, StringComparison.InvariantCultureIgnoreCase) == 0).Any();

            int ctr = 1;
            while (exists)
            {
                reportNameTmp = reportName + " (" + ctr++ + ").pdf";
                exists = existingFiles.Where(fn => String.Compare(fn, reportNameTmp, StringComparison.InvariantCultureIgnoreCase) == 0).Any();
            }

            return reportNameTmp;
        }

        /// <summary>
        /// An empty or null target state counts as success without a DMS call, so an unset status
        /// setting turns that update off. A false result or an exception is logged and returned as
        /// false.
        /// </summary>
        private bool TryUpdateDocumentStateInDms(Document doc, string torderelState)
        {
            if (string.IsNullOrEmpty(torderelState))
            {
                return true;
            }

            var logPrefix = doc.LogPrefix;
            Log.Info(logPrefix + "Setting document state to " + torderelState);
            
            try
            {
                bool success = _torderelConnector.UpdateDocumentState(doc.TorderelDocumentId, torderelState);
                if (!success)
                {
                    Log.Warn(logPrefix + "Failed to set document state to " + torderelState);
                }
                return success;
            }
            catch (Exception e)
            {
                Log.Warn($"{logPrefix}Failed to set document state to {torderelState}: {e.Message}", e);
                return false;
            }
        }

        /// <summary>
        /// Like the other helpers below, this creates a new LorreTixService from loginService for
        /// each call and lets exceptions reach the caller.
        /// </summary>
        private GroupInformation GetWorkflowInformations(string token)
        {
            return new LorreTixService(loginService).GetGroupInformationForToken(token);
        }

        /// <summary>
        /// Null means no state was returned; ProcessWorkflows turns that into Error.
        /// </summary>
        private WorkflowState? GetWorkflowInformation(string workflowId)
        {
            return new LorreTixService(loginService).GetWorkflowInformation(workflowId);
        }

        /// <summary>
        /// Cancels each non-empty workflow id, while the logged list shows every id. An exception
        /// from any single cancellation stops the remaining ones and returns false; a group without
        /// documents also returns false.
        /// </summary>
        private bool TryCancelWorkflows(GroupWithDocuments dg)
        {
            try
            {
                var service = new LorreTixService(loginService);

                if (dg.Documents == null || dg.Documents.Count == 0)
                {
                    Log.Warn("No documents for group "+dg.DocumentGroup.LorreTixGroupId);
                    return false;
                }

                var wfs = dg.Documents.Select(dc => dc.LorreTixWorkflowId).Aggregate((a,b) => a+", "+b);

                Log.Info("Canceling workflows "+wfs);
                foreach (var document in dg.Documents.Where(dc => !string.IsNullOrEmpty(dc.LorreTixWorkflowId)))
                {
                    service.CancelWorkflow(document.LorreTixWorkflowId);
                }
                
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Workflow cancellation failed: " + e.Message, e);
                return false;
            }
        }

        private void RemindWorkflow(string workflowId)
        {
            var service = new LorreTixService(loginService);
            service.RemindWorkflow(workflowId);
        }

        private void DeleteWorkflow(string workflowId)
        {
            var service = new LorreTixService(loginService);
            service.DeleteWorkflow(workflowId);
        }

        /// <summary>
        /// Throws on failure; the catch in ProcessWorkflows then counts the error for a
        /// ReadyForDownload document.
        /// </summary>
        private byte[] DownloadDocument(string workflowId)
        {
            var service = new LorreTixService(loginService);
            return service.DownloadDocument(workflowId);                        
        }

        /// <summary>
        /// Any exception is logged and yields null, so a failed report download never blocks the
        /// upload of the document.
        /// </summary>
        private byte[] TryDownloadReport(string workflowId)
        {
            byte[] report = null;
            try
            {
                Log.Info($"Downloading workflow-report for workflow {workflowId}");
                var service = new LorreTixService(loginService);
                report = service.DownloadReport(workflowId);
            }
            catch (Exception e)
            {
                Log.Warn("workflow-report download failed: " + e.Message, e);
            }

            return report;
        }

        private byte[] TryDownloadVerificationReport(string workflowId)
        {
            Log.Error("Verification report download not supported");
            return null;
        }
        /// <summary>
        /// Returns null on any exception, which DownloadAndUpdateCommentsForWorkflow treats like
        /// having no comments.
        /// </summary>
        public IEnumerable<WorkflowComment> TryGetComments(string workflowId)
        {
            try
            {
                Log.Info($"Downloading workflow-comments for workflow {workflowId}");
                var service = new LorreTixService(loginService);
                return service.GetComments(workflowId);
            }
            catch (Exception e)
            {
                Log.Warn("comment download failed: " + e.Message, e);
            }

            return null;
        }


        /// <summary>
        /// trigger update
        /// </summary>
        public void TriggerUpdate()
        {
            // Only sets the flag; the loop reads it at its next SleepInterval check and ends the
            // wait once minUpdateInterval allows.
            updateTriggered=true;
            return;
        }

    }
}
