/*
 * Exercises the agent program's non-WPF logic in-process: parsing of second-instance arguments,
 * delivery of a restart command between processes, the delete command's CanExecute rule, and the
 * agent-service worker and its wrapper against stub HTTP servers. Each test instance owns a
 * TestProfile and a list of stubs that Serve starts and Dispose stops. Dispose then resets the
 * LorreTix connection factory, clears pooled SQLite connections and disposes the profile last.
 * Settings come from the SettingsService singleton, so each test assigns to it before building the
 * services that receive it. The worker tests subscribe their handlers first, then start work on a
 * background thread and wait on a signal or a join with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Events;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.Storage.Database;
using DE.Zalritec.Torderel.Storage.Models;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.TorderelLib;
using License;
using PrivoLia;
using PrivoLia.Model;
using PrivoLia.Tools;
using RestSharp;
using Servers;
using TorderelAgent.Remote.Client;
using TorderelAgentWorker;
using TorderelConnectorService;
using TorderelConnectorService.Login;
using TorderelConnectorService.Torderel;
using Xunit;
using Mode = PrivoLia.Tools.AgentCommandlineParser.AgentCommandlineMode;

namespace Torderel.Tests
{
    /// <summary>
    /// PrivoLia's parts that run without WPF: the commands the running agent receives, the delete rule
    /// of its status window, the agent-service poll and AgentWorkerWrapper's choice of worker.
    /// </summary>
    public class AgentProgramTests : IDisposable
    {
        private const string Account = "creator@kanzlei.example";
        private readonly TestProfile profile = new TestProfile();
        /// <summary>
        /// Obtained from the SettingsService singleton; tests change it before constructing any
        /// service that is handed these settings.
        /// </summary>
        private readonly SettingsModel settings = SettingsService.GetInstance().Settings;
        /// <summary>
        /// Every stub started through Serve is kept here so Dispose can stop it.
        /// </summary>
        private readonly List<StubApi> servers = new List<StubApi>();

        public void Dispose()
        {
            // Servers go first, then pooled SQLite connections are cleared before the profile is
            // disposed, since the agent database file is placed under the profile root.
            servers.ForEach(s => s.Dispose());
            TestProfile.ResetLorreTixConnectionFactory();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            profile.Dispose();
        }

        /// <summary>
        /// Adds the stub to the disposal list before starting it and returns the same instance with
        /// its own type, so callers can read Port or BaseUrl.
        /// </summary>
        private T Serve<T>(T api) where T : StubApi
        {
            servers.Add(api);
            api.Start();
            return api;
        }

        /// <summary>
        /// Points the shared settings at a fresh agent-service stub on a free port; servers[0] is
        /// this stub only when nothing was served earlier in the test.
        /// </summary>
        private void UseAgentService()
        {
            var service = Serve(new AgentServiceApi(TestProfile.FreePort()));
            settings.AgentServiceProtocol = "http://";
            settings.AgentServiceHost = "127.0.0.1";
            settings.AgentServicePort = service.Port.ToString();
        }

        // Modes by name: xunit cannot read PrivoLia's WPF assembly attributes under Mono, so its
        // enum would drop the data rows at discovery.
        [Theory]
        [InlineData("/config", "CONFIGURATION")]
        [InlineData("fp-sign-agent:start", "STARTUP")]
        [InlineData("fp-sign-agent:update-list", "SHOW_UPDATE_DIALOG")]
        [InlineData("/shutdown", "SHUTDOWN")]
        [InlineData("/unknown", "UNKNOWN")]
        public void SecondInstanceCommandLineIsParsed(string argument, string mode)
        {
            // The argument array mirrors a second launch: an executable path first, the command
            // second.
            var parser = new AgentCommandlineParser(new[] { @"C:\Programme\PrivoLia.exe", argument });
            // Mode name and validity are checked as one tuple, so "/unknown" must give UNKNOWN
            // with IsValid false and every other row a valid mode.
            Assert.Equal((mode, mode != "UNKNOWN"), (parser.Mode.ToString(), parser.IsValid));
        }

        [Fact]
        public void LorreTixRedirectAsksForAnUpdateOfItsWorkflow()
        {
            // The update URI carries workflowId, tenantId and tokenId as query parameters; only
            // the workflow and token values are asserted.
            var parser = new AgentCommandlineParser(new[] { "PrivoLia.exe", "fp-sign-agent:update?workflowId=wf-1&tenantId=t-1&tokenId=tok-1" });
            Assert.Equal((Mode.UPDATE, "wf-1", "tok-1"), (parser.Mode, parser.WorkflowId, parser.TokenId));
        }

        [Fact]
        public void RestartSentAfterSavedSettingsReachesTheRunningAgent()
        {
            // A blocking collection lets the test thread wait for the argv raised on the receiving
            // side.
            var received = new BlockingCollection<string[]>();
            new ReceivingInterProcessCommunicator().EventReceived += received.Add;
            // Short pause so the receiver can be listening before the message is sent.
            Thread.Sleep(200);

            // Sends "/restart" over the channel named "Agent".
            InterProcessCommunicator.Send("Agent", "/restart");

            // Waits up to 10 seconds; the received argv is then parsed as a command line and must
            // yield RESTART.
            Assert.True(received.TryTake(out var argv, 10000));
            Assert.Equal(Mode.RESTART, new AgentCommandlineParser(argv).Mode);
        }

        /// <summary>
        /// Rows: Complete and CancelledAfterRemind are deletable when AllowOverviewDeletion is on;
        /// WaitOnCompletion and CheckedOut are not; Complete with deletion off is not.
        /// </summary>
        [Theory]
        [InlineData(DocumentState.Complete, true, true)]
        [InlineData(DocumentState.CancelledAfterRemind, true, true)]
        [InlineData(DocumentState.WaitOnCompletion, true, false)]
        [InlineData(DocumentState.CheckedOut, true, false)]
        [InlineData(DocumentState.Complete, false, false)]
        public void OnlyFinishedEntriesCanBeDeletedAndOnlyWhenAllowed(DocumentState state, bool allowed, bool expected)
        {
            settings.AllowOverviewDeletion = allowed;
            // Only the settings take part in CanExecute here; the last two constructor arguments
            // are null.
            var command = new DeleteEntryCmnd(settings, new StatusModel(), null, null);
            Assert.Equal(expected, command.CanExecute(new DocumentStatusViewModel { State = state }));
            // A null parameter is refused in every row, whatever the state or setting.
            Assert.False(command.CanExecute(null));
        }

        [Fact]
        public void AgentServiceEventsBecomeNoticesAndWarnings()
        {
            UseAgentService();
            // Events are queued on the stub's stub/events endpoint for the account before the
            // worker polls.
            using (var http = new RestClient(servers[0].BaseUrl))
            {
                // Three events: type 0 with a document id, type 2 with a message, type 1 with a
                // message; the assertions expect only types 0 and 2 to produce output.
                foreach (var body in new[] { "{\"eventType\":0,\"documentName\":\"Vertrag.pdf\",\"torderelDocumentId\":\"d-1\"}",
                                             "{\"eventType\":2,\"message\":\"DMS nicht erreichbar\"}", "{\"eventType\":1,\"message\":\"Info\"}" })
                {
                    Assert.True(http.Execute(new RestRequest("stub/events?lorreTixAccount=" + Account, Method.Post).AddStringBody(body, DataFormat.Json)).IsSuccessful);
                }
            }
            // The login service gets the username directly, matching the account the events were
            // queued under.
            var worker = new AgentServiceWorker(new TorderelAgentClient(new TorderelAgentConnectionFactory(settings)),
                new LoginService(settings, new WindowsStoreCredentialProvider()) { Username = Account });
            var finished = new List<Event>();
            var warnings = new List<string>();
            // Set when WorkFinished fires, marking the end of one poll.
            var passed = new ManualResetEventSlim();
            worker.ProcessingFinished += finished.Add;
            worker.WorkError += warnings.Add;
            worker.WorkFinished += passed.Set;

            // StartWork polls until the process ends, as on the agent's worker thread.
            new Thread(worker.StartWork) { IsBackground = true }.Start();

            // Up to 30 seconds for one poll to complete.
            Assert.True(passed.Wait(30000));
            // Exactly one ProcessingFinished, carrying d-1 from the type 0 event; the type 1 event
            // produced none.
            Assert.Equal("d-1", finished.Single().TorderelDocumentId);
            // Only the type 2 message became a warning.
            Assert.Equal(new[] { "DMS nicht erreichbar" }, warnings);
        }

        [Fact]
        public void ConfiguredAgentServiceWithoutLicenceLeavesTheWorkToTheLocalWorker()
        {
            // LorreTix and DMS stubs start before the agent-service stub, so here servers[0] is
            // not the agent service.
            var lorreTix = Serve(new LorreTixApi(TestProfile.FreePort()));
            var dms = Serve(new DmsApi(TestProfile.FreePort()));
            UseAgentService();
            TestProfile.UseLorreTix(settings, lorreTix);
            settings.TorderelConnectProtocol = "http://";
            settings.TorderelConnectHost = "127.0.0.1";
            settings.TorderelConnectPort = dms.Port.ToString();
            // Database file under the test profile root.
            settings.DBPath = Path.Combine(profile.Root, "agent.db");
            var credentials = new WindowsStoreCredentialProvider();
            // These saved credentials are what the LoginService signs in with for the licence
            // update and the local worker's pass.
            credentials.SaveCredentials(new NetworkCredential(Account, "Creator!1"));

            // built as AgentMainWindow builds it
            var loginService = new LoginService(settings, credentials);
            var dao = new DocumentDao(new DBConnector(settings.DBPath));
            var licenseService = new LicenseService(LorreTixConnectionFactoryV2.GetInstance(settings), Constants.LICENSE_SIG_PUB_KEYS) { AuthenticationProvider = loginService };
            var worker = new AgentWorker(settings, licenseService,
                new TorderelConnector(new TorderelConnectionFactory(settings, new DefaultTorderelCredentialProvider(settings)), DomainsService.OfflineDomainsService),
                dao, loginService, new AgentWorkerModeProvider());
            var client = new TorderelAgentClient(new TorderelAgentConnectionFactory(settings));
            // Licence state is fetched before the wrapper is built from this licence service.
            licenseService.UpdateIfNecessary();
            var wrapper = new AgentWorkerWrapper(worker, new AgentServiceWorker(client, loginService), client, dao, settings, licenseService);
            // Stopping the local worker when the wrapper reports WorkFinished ends its loop after
            // one pass, so the thread can exit.
            wrapper.WorkFinished += worker.Stop;

            // The setting is on but the wrapper's own flag is off: configuration alone does not
            // select the agent-service worker when the licence lacks it.
            Assert.True(settings.AgentServiceEnabled);
            Assert.False(wrapper.AgentServiceEnabled);
            var thread = new Thread(wrapper.StartWork) { IsBackground = true };
            thread.Start();
            // the agent-service loop never returns; the local worker stops after its pass
            Assert.True(thread.Join(60000));
            // The DAO, shared with the local worker, carries the signed-in account after the pass,
            // showing the local worker ran.
            Assert.Equal(Account, dao.LorreTixAccount);
        }
    }
}
