/*
 * Runs AgentWorker end to end, one pass per test: a test seeds the SQLite database with a group
 * and document, sets workflow state on the LorreTix stub, runs Pass, then reads back the stored
 * document and the DMS stub's copy. The constructor starts both stubs, points the shared settings
 * at them with the DMS status names and report download, saves the creator's credentials and opens
 * the DAO; Dispose stops the stubs and releases the database before the profile. Started signs in
 * and posts a workflow intent so a real token and workflow exist on the stub, Settle moves that
 * workflow to complete, reject or abort, and DmsDocument merges a DMS document with its structure
 * items. The reminder tests instead use a Stored overload that writes groups directly with chosen
 * ages and counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.Storage.Database;
using DE.Zalritec.Torderel.Storage.Models;
using DE.Zalritec.Torderel.TelbeLia.Exceptions;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.TorderelLib;
using License;
using Newtonsoft.Json.Linq;
using RestSharp;
using Servers;
using TorderelConnectorService;
using TorderelConnectorService.Login;
using TorderelConnectorService.Torderel;
using TorderelAgentWorker;
using Xunit;

namespace Torderel.Tests
{
    /// <summary>
    /// AgentWorker joined as PrivoLia's AgentMainWindow does, against the LorreTix and DMS stand-ins
    /// and a fresh SQLite database; each pass is one round of StartWork, stopped when it finishes.
    /// </summary>
    public class AgentWorkerTests : IDisposable
    {
        private const string Creator = "creator@kanzlei.example";
        /// <summary>
        /// Minimal bytes with a PDF header and EOF marker, sent as the workflow document.
        /// </summary>
        private static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n%signed\n%%EOF\n");

        private readonly TestProfile profile = new TestProfile();
        /// <summary>
        /// Started in the constructor, unlike the DMS stub, which starts at field initialisation.
        /// </summary>
        private readonly LorreTixApi lorreTix = new LorreTixApi(TestProfile.FreePort());
        /// <summary>
        /// Start returns the stub, so the field holds an already running server.
        /// </summary>
        private readonly StubApi dms = new DmsApi(TestProfile.FreePort()).Start();
        private readonly SettingsModel settings;
        private readonly WindowsStoreCredentialProvider credentials = new WindowsStoreCredentialProvider();
        private readonly DocumentDao dao;

        public AgentWorkerTests()
        {
            lorreTix.Start();
            // The SettingsService singleton; every assignment below is visible to the services
            // built later in the test.
            settings = SettingsService.GetInstance().Settings;
            TestProfile.UseLorreTix(settings, lorreTix);
            settings.TorderelConnectProtocol = "http://";
            settings.TorderelConnectHost = "127.0.0.1";
            settings.TorderelConnectPort = dms.Port.ToString();
            // Status names the worker writes to the DMS document: finished as "Unterschrieben",
            // rejected as "Abgelehnt", error as "Entwurf"; the assertions compare
            // document_state.name with these.
            settings.DmsStatusWorkflowFinished = "Unterschrieben";
            settings.DmsStatusWorkflowRejected = "Abgelehnt";
            settings.DmsStatusWorkflowError = "Entwurf";
            // With report download on, a completed workflow adds "Vertrag - Report.pdf" as a
            // second structure item.
            settings.DownloadWorkflowReport = true;
            settings.DBPath = Path.Combine(profile.Root, "agent.db");
            // Reset after the LorreTix settings are applied, so later GetInstance(settings) calls
            // are built from this test's settings.
            TestProfile.ResetLorreTixConnectionFactory();
            credentials.SaveCredentials(new NetworkCredential(Creator, "Creator!1"));
            // DAO on a fresh database file under the profile root.
            dao = new DocumentDao(new DBConnector(settings.DBPath));
        }

        public void Dispose()
        {
            lorreTix.Dispose();
            dms.Dispose();
            TestProfile.ResetLorreTixConnectionFactory();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            profile.Dispose();
        }

        // As AgentMainWindow builds it.
        private AgentWorker Worker()
        {
            // Built in the order the agent window uses; UpdateIfNecessary runs before the worker
            // exists, and with missing or wrong credentials a LorreTixLoginException escapes from
            // this construction, as WorkerNeedsAValidSignIn expects.
            var loginService = new LoginService(settings, credentials);
            var connector = new TorderelConnector(new TorderelConnectionFactory(settings, new DefaultTorderelCredentialProvider(settings)), DomainsService.OfflineDomainsService);
            var licenseService = new LicenseService(LorreTixConnectionFactoryV2.GetInstance(settings), Constants.LICENSE_SIG_PUB_KEYS) { AuthenticationProvider = loginService };
            licenseService.UpdateIfNecessary();
            return new AgentWorker(settings, licenseService, connector, dao, loginService, new AgentWorkerModeProvider());
        }

        /// <summary>
        /// WorkError is collected and WorkFinished calls Stop, so StartWork returns on this thread
        /// after one pass; handlers must be attached before StartWork or that pass's errors are
        /// missed.
        /// </summary>
        private static List<string> Pass(AgentWorker worker)
        {
            var errors = new List<string>();
            worker.WorkError += errors.Add;
            worker.WorkFinished += worker.Stop;
            worker.StartWork();
            return errors;
        }

        // A workflow of the DMS document as the connector starts it, and the group the connector stores for it.
        private (string Workflow, Document Doc) Started(string dmsId = "d-1", string structureItem = "s-1", string token = null, int ageDays = 0)
        {
            // Signs in as the creator and posts an intent with one document and one recipient; the
            // answer's token identifies the new group on the stub.
            var login = new LoginService(settings, credentials);
            Assert.True(login.TryLogin().LoginSuccess);
            var intent = new RestRequest("intents/workflow", Method.Post).AddStringBody(new JObject
            {
                ["createIntent"] = new JObject
                {
                    ["workflowDocuments"] = new JArray(new JObject { ["documentName"] = "Vertrag.pdf", ["documentContentBase64"] = Convert.ToBase64String(Pdf) }),
                    ["recipientGroups"] = new JArray(new JObject { ["recipients"] = new JArray(new JObject { ["email"] = "erika@beispiel.example" }) })
                }
            }.ToString(), DataFormat.Json);
            var answer = JObject.Parse(login.ConnectionFactoryV2.GetRestClient().Execute(intent).Content);

            // Dated ageDays back; with a given token the expiry is set a day in the past, e.g.
            // "expired-token" gets now minus one day, otherwise the stub's token expires a day
            // ahead.
            var group = new DocumentGroup
            {
                ClientName = "Muster GmbH", Created = DateTime.Now.AddDays(-ageDays), LastUpdate = DateTime.Now.AddDays(-ageDays), JobType = JobType.Workflow,
                LorreTixToken = token ?? (string)answer["token"], LorreTixTokenExpiry = token == null ? DateTime.Now.AddDays(1) : DateTime.Now.AddDays(-1), LorreTixAccount = Creator
            };
            Assert.True(dao.SaveOrUpdate(group));
            // The document starts in Sending without a workflow id; the worker has to resolve the
            // workflow through the group's token.
            var doc = new Document { DocumentName = "Vertrag.pdf", TorderelDocumentId = dmsId, TorderelStructureItemId = structureItem, State = DocumentState.Sending, LastUpdate = DateTime.Now, GroupId = group.Id.Value };
            Assert.True(dao.SaveOrUpdate(doc));
            // The workflow id is looked up with the stub's token even when the group stores a
            // different one, so callers can Settle it either way.
            return (new LorreTixService(login).GetGroupInformationForToken((string)answer["token"]).Workflows.Single().WorkflowId, doc);
        }

        /// <summary>
        /// Re-reads the document through its group; Single requires the group to hold exactly one
        /// document.
        /// </summary>
        private Document Stored(Document doc) => dao.GetDocumentGroupForDocumentId(doc.Id.Value).Documents.Single();

        /// <summary>
        /// Posts stub/workflows/{workflow}/{action} to change the workflow's state on the LorreTix
        /// stub.
        /// </summary>
        private void Settle(string workflow, string action)
        {
            using (var http = new RestClient(lorreTix.BaseUrl))
            {
                Assert.True(http.Execute(new RestRequest("stub/workflows/" + workflow + "/" + action, Method.Post)).IsSuccessful);
            }
        }

        /// <summary>
        /// Reads a DMS document and adds its structure items under "structure_items", so one object
        /// answers both state and file questions.
        /// </summary>
        private JObject DmsDocument(string id)
        {
            using (var http = new RestClient(dms.BaseUrl))
            {
                var document = JObject.Parse(http.Execute(new RestRequest("torderel/api/dms/v2/documents/" + id)).Content);
                document["structure_items"] = JArray.Parse(http.Execute(new RestRequest("torderel/api/dms/v2/documents/" + id + "/structure-items")).Content);
                return document;
            }
        }

        [Fact]
        public void SignedWorkflowIsUploadedIntoTheDmsWithItsReport()
        {
            var (workflow, doc) = Started();
            Settle(workflow, "complete");
            var worker = Worker();
            var finished = new List<Document>();
            worker.ProcessingFinished += (d, g) => finished.Add(d);

            // The pass raised no WorkError.
            Assert.Empty(Pass(worker));

            var stored = Stored(doc);
            // Workflow id filled in, state Complete and an empty, not null, last error.
            Assert.Equal((workflow, DocumentState.Complete, ""), (stored.LorreTixWorkflowId, stored.State, stored.StatusLastError));
            Assert.Equal(doc.Id, finished.Single().Id);
            var document = DmsDocument("d-1");
            Assert.Equal("Unterschrieben", (string)document["document_state"]["name"]);
            var items = (JArray)document["structure_items"];
            // The signed file first, then the report.
            Assert.Equal(new[] { "Vertrag.pdf", "Vertrag - Report.pdf" }, items.Select(i => (string)i["name"]));
            // The first item's file id is no longer f-1, so the signed PDF replaced the original
            // file.
            Assert.NotEqual("f-1", (string)items[0]["document_file_id"]);
        }

        /// <summary>
        /// reject gives Rejected and DMS state "Abgelehnt"; abort gives ErrorAbort with the DMS
        /// state untouched; no action leaves WaitOnCompletion with no error.
        /// </summary>
        [Theory]
        [InlineData("reject", DocumentState.Rejected, "Abgelehnt", "Workflow wurde abgelehnt")]
        [InlineData("abort", DocumentState.ErrorAbort, null, "In FP Sign ist ein Fehler aufgetreten")]
        [InlineData(null, DocumentState.WaitOnCompletion, null, null)]
        public void RejectedAbortedAndRunningWorkflowsAreRecorded(string action, DocumentState state, string dmsState, string error)
        {
            // Applies to every row of this theory.
            settings.MaxAgentErrorCount = 1;
            var (workflow, doc) = Started();
            if (action != null) Settle(workflow, action);
            var worker = Worker();
            var finished = 0;
            worker.ProcessingFinished += (d, g) => finished++;

            Assert.Empty(Pass(worker));

            var stored = Stored(doc);
            Assert.Equal((state, error), (stored.State, stored.StatusLastError));
            // None of these outcomes raises ProcessingFinished.
            Assert.Equal(0, finished);
            var document = DmsDocument("d-1");
            // The null-conditional index yields null when the DMS document has no state, as the
            // abort and running rows expect.
            Assert.Equal(dmsState, (string)document["document_state"]?["name"]);
            // The original file stays in place when the workflow did not complete.
            Assert.Equal("f-1", (string)document["structure_items"][0]["document_file_id"]);
        }
        /// <summary>
        /// The ids make the DMS stub refuse the signed upload; the expected state names the reason.
        /// </summary>
        [Theory]
        [InlineData("d-2", "s-2", DocumentState.CheckedOut)]
        [InlineData("d-404", "s-404", DocumentState.DeletedInDms)]
        public void SignedDocumentThatTheDmsCannotTakeKeepsItsReason(string dmsId, string structureItem, DocumentState state)
        {
            var (workflow, doc) = Started(dmsId, structureItem);
            Settle(workflow, "complete");

            Assert.Empty(Pass(Worker()));

            var stored = Stored(doc);
            Assert.Equal(state, stored.State);
            // The refusal is kept as a non-empty last error.
            Assert.NotEmpty(stored.StatusLastError);
        }

        [Fact]
        public void SignedDocumentWhoseDmsItemHasNoNameKeepsItsOwnName()
        {
            // Report download off, so no report item is added to the list checked below.
            settings.DownloadWorkflowReport = false;
            string nameless;
            using (var http = new RestClient(dms.BaseUrl))
            {
                // Creates a structure item for file f-1 without a name and keeps its id; the
                // started document then points at that item.
                nameless = (string)JObject.Parse(http.Execute(new RestRequest("torderel/api/dms/v2/documents/d-1/structure-items", Method.Post).AddJsonBody(new { fileId = "f-1" })).Content)["id"];
            }
            var (workflow, doc) = Started(structureItem: nameless);
            Settle(workflow, "complete");

            Assert.Empty(Pass(Worker()));

            Assert.Equal((DocumentState.Complete, ""), (Stored(doc).State, Stored(doc).StatusLastError));
            // The document's own name is used for the item in the DMS.
            Assert.Contains("Vertrag.pdf", DmsDocument("d-1")["structure_items"].Select(i => (string)i["name"]));
        }

        /// <summary>
        /// Without a follow-up group the DMS document is set to the error status "Entwurf"; with
        /// one it is left untouched.
        /// </summary>
        [Theory]
        [InlineData(false, "Entwurf")]
        [InlineData(true, null)]
        public void ExpiredTokenFailsItsDocumentsAndTellsTheDmsUnlessAFollowUpExists(bool followUp, string dmsState)
        {
            // Group carrying "expired-token" whose expiry lies a day in the past.
            var (_, doc) = Started(token: "expired-token");
            // A second group for the same DMS document d-1 with a valid token, the follow-up.
            if (followUp) Started();

            Assert.Empty(Pass(Worker()));

            var stored = Stored(doc);
            // In both rows the document becomes Expired with "Token expired".
            Assert.Equal((DocumentState.Expired, "Token expired"), (stored.State, stored.StatusLastError));
            Assert.Equal(dmsState, (string)DmsDocument("d-1")["document_state"]?["name"]);
        }

        [Fact]
        public void ExpiredTokenLeavesDocumentsWithARunningWorkflowFollowed()
        {
            var (workflow, waiting) = Started(token: "expired-token");
            // A second document in the same expired group already has a workflow and is waiting on
            // completion.
            var running = new Document { DocumentName = "Anlage.pdf", TorderelDocumentId = "d-2", TorderelStructureItemId = "s-2", LorreTixWorkflowId = workflow, State = DocumentState.WaitOnCompletion, LastUpdate = DateTime.Now, GroupId = waiting.GroupId };
            Assert.True(dao.SaveOrUpdate(running));

            Assert.Empty(Pass(Worker()));

            var docs = dao.GetDocumentGroupForDocumentId(running.Id.Value).Documents;
            // Only the document without a workflow expires; the one with a running workflow keeps
            // its state.
            Assert.Equal((DocumentState.Expired, DocumentState.WaitOnCompletion), (docs.Single(d => d.Id == waiting.Id).State, docs.Single(d => d.Id == running.Id).State));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("wrong")]
        public void WorkerNeedsAValidSignIn(string password)
        {
            // No saved credentials; the "wrong" row then saves a bad password.
            credentials.RemoveCredentials();
            if (password != null) credentials.SaveCredentials(new NetworkCredential(Creator, password));

            Assert.Throws<LorreTixLoginException>(() => Worker());
            // After the failed sign-in no credentials remain saved, so in the "wrong" row the bad
            // password was removed during construction.
            Assert.False(credentials.HasSavedCredentials);
        }
        // A group as the DAO holds it after its token was resolved.
        private DocumentGroup Stored(JobType jobType, int createdDaysAgo, int? remindCount, int? lastRemindDaysAgo, DocumentState state, string workflow = "4711")
        {
            // Group with token "token" valid until tomorrow and the chosen age, remind count and
            // last reminder, plus one document d-1 with the given workflow and state.
            var group = new DocumentGroup
            {
                ClientName = "Muster GmbH", Created = DateTime.Now.AddDays(-createdDaysAgo), LastUpdate = DateTime.Now.AddDays(-createdDaysAgo), JobType = jobType,
                LorreTixToken = "token", LorreTixTokenExpiry = DateTime.Now.AddDays(1), LorreTixAccount = Creator, RemindCount = remindCount,
                LastRemind = lastRemindDaysAgo == null ? (DateTime?)null : DateTime.Now.AddDays(-lastRemindDaysAgo.Value)
            };
            Assert.True(dao.SaveOrUpdate(group));
            Assert.True(dao.SaveOrUpdate(new Document { DocumentName = "Vertrag.pdf", TorderelDocumentId = "d-1", TorderelStructureItemId = "s-1", LorreTixWorkflowId = workflow, State = state, LastUpdate = DateTime.Now, GroupId = group.Id.Value }));
            return group;
        }

        /// <summary>
        /// Rows: a workflow 8 days old with no reminders is due a reminder, 6 days old is not; 30
        /// days old with 3 reminders, the last 8 days ago, is cancelled only when cancelling is
        /// enabled; 1 reminder 6 days ago waits; signature jobs are never reminded here.
        /// </summary>
        [Theory]
        [InlineData(JobType.Workflow, 8, null, null, true, RemindHelper.RemindAction.Remind)]
        [InlineData(JobType.Workflow, 30, 3, 8, true, RemindHelper.RemindAction.Cancel)]
        [InlineData(JobType.Workflow, 30, 3, 8, false, RemindHelper.RemindAction.None)]
        [InlineData(JobType.Workflow, 6, null, null, true, RemindHelper.RemindAction.None)]
        [InlineData(JobType.Workflow, 30, 1, 6, true, RemindHelper.RemindAction.None)]
        [InlineData(JobType.Signature, 8, null, null, true, RemindHelper.RemindAction.None)]
        public void RemindersAndCancellationsFallDueAfterTheWait(JobType jobType, int createdDaysAgo, int? remindCount, int? lastRemindDaysAgo, bool cancelEnabled, RemindHelper.RemindAction action)
        {
            settings.ReminderEnabled = true;
            settings.CancelAfterRemindExpiry = cancelEnabled;
            Stored(jobType, createdDaysAgo, remindCount, lastRemindDaysAgo, DocumentState.WaitOnCompletion);
            // The DAO account is set to the stored group's account before open workflows are
            // listed.
            dao.LorreTixAccount = Creator;

            // The single open workflow, with its documents filled in, is what GetRemindAction
            // evaluates.
            var group = dao.PopulateDocumentsV2(dao.ListOpenWorkflows().Single());

            Assert.Equal(action, new RemindHelper(settings).GetRemindAction(group));
        }

        [Fact]
        public void DueReminderWaitsForTheLicence()
        {
            settings.ReminderEnabled = true;
            // Eight days old, like the first row of the reminder theory, so a reminder is due.
            var (workflow, doc) = Started(ageDays: 8);

            Assert.Empty(Pass(Worker()));

            var group = dao.GetDocumentGroupForDocumentId(doc.Id.Value);
            // Still due but not sent: state unchanged, RemindCount still 0 (null counts as 0) and
            // the stub's recipient shows 0 reminders.
            Assert.Equal(DocumentState.WaitOnCompletion, group.Documents.Single().State);
            Assert.Equal(RemindHelper.RemindAction.Remind, new RemindHelper(settings).GetRemindAction(group));
            Assert.Equal(0, group.DocumentGroup.RemindCount ?? 0);
            using (var http = new RestClient(lorreTix.BaseUrl))
            {
                Assert.Equal(0, (int)JObject.Parse(http.Execute(new RestRequest("stub/workflows/" + workflow)).Content)["recipients"][0]["reminders"]);
            }
        }

        [Fact]
        public void CleanupRemovesFinishedGroupsUnchangedForLongerThanConfigured()
        {
            // A finished group 200 days old is expected to go and one 100 days old to stay, so the
            // configured age lies between the two.
            var finished = Stored(JobType.Workflow, 200, null, null, DocumentState.Complete);
            var recent = Stored(JobType.Workflow, 100, null, null, DocumentState.Complete);
            var (workflow, running) = Started(ageDays: 200);
            // The 200-day group gets its workflow and a waiting state, so it counts as running and
            // must survive cleanup despite its age.
            running.LorreTixWorkflowId = workflow;
            running.State = DocumentState.WaitOnCompletion;
            Assert.True(dao.SaveOrUpdate(running));

            Assert.Empty(Pass(Worker()));

            // Ids of the groups left after the pass.
            var left = dao.ListAllDocumentGroups().Select(g => g.Id).ToList();
            Assert.DoesNotContain(finished.Id, left);
            Assert.Contains(recent.Id, left);
            Assert.Contains(running.GroupId, left);
        }
    }
}
