/*
 * Runs the agent client against a local stub of the agent service and checks saving, listing and
 * deleting groups, the connection checker's verdicts, which calls throw or swallow failures, and
 * one-time event delivery. xUnit builds a fresh instance per test, so each test gets its own stub,
 * and Dispose stops it and releases the profile. The tests expect repointing the shared settings
 * to redirect the already built client.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DE.Zalritec.Torderel.CommonLib.Events;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Storage.Models;
using RestSharp;
using Servers;
using TorderelAgent.Remote.Client;
using Xunit;

namespace Torderel.Tests
{
    public class AgentClientTests : IDisposable
    {
        /// <summary>
        /// Every group built by Group belongs to this account; reads for any other account are
        /// expected to come back empty.
        /// </summary>
        private const string Account = "user@example.org";
        private readonly TestProfile profile = new TestProfile();
        private readonly StubApi service = new AgentServiceApi(TestProfile.FreePort()).Start();
        private readonly SettingsModel settings;
        private readonly TorderelAgentClient client;

        public AgentClientTests()
        {
            // The SettingsService singleton's settings are changed in place by Point, and the
            // connection factory is given this same object.
            settings = SettingsService.GetInstance().Settings;
            Point(settings, service.Port);
            client = new TorderelAgentClient(new TorderelAgentConnectionFactory(settings));
        }

        public void Dispose()
        {
            service.Dispose();
            profile.Dispose();
        }

        private static void Point(SettingsModel settings, int port)
        {
            settings.AgentServiceProtocol = "http://";
            settings.AgentServiceHost = "127.0.0.1";
            settings.AgentServicePort = port.ToString();
        }

        /// <summary>
        /// Builds one group with a document per id, in order: Group("d1","d2") gives d1.pdf and
        /// d2.pdf, both Sending, with the id as Torderel id and tag.
        /// </summary>
        private static GroupWithDocuments Group(params string[] dmsIds)
        {
            var group = new GroupWithDocuments
            {
                DocumentGroup = new DocumentGroup
                {
                    ClientName = "Client", Created = DateTime.Now, LastUpdate = DateTime.Now, LorreTixToken = "token",
                    LorreTixTokenExpiry = DateTime.Now.AddDays(1), JobType = JobType.Workflow, LorreTixAccount = Account
                }
            };
            group.Documents.AddRange(dmsIds.Select(id => new Document { DocumentName = id + ".pdf", TorderelDocumentId = id, State = DocumentState.Sending, LorreTixTag = id }));
            return group;
        }

        [Fact]
        public void SavesListsAndDeletesDocumentGroupsRemotely()
        {
            // The version is compared rather than fixed, because the stub's starting value is not
            // asserted; any save must raise it.
            var version = client.GetCurrentDataVersion();
            client.SaveRemote(Group("d1", "d2"));
            client.SaveRemote(Group("d3"));
            Assert.True(client.GetCurrentDataVersion() > version);

            var groups = client.ReadRemoteDocuments(Account);
            Assert.Equal(2, groups.Count);
            var pair = groups.Single(g => g.Documents.Count == 2);
            Assert.Equal(new[] { "d1", "d2" }, pair.Documents.Select(d => d.TorderelDocumentId));
            Assert.Equal(JobType.Workflow, pair.JobType);
            Assert.Equal(DocumentState.Sending, pair.Documents[0].State);
            Assert.Equal("Client", pair.ClientName);
            Assert.Empty(client.ReadRemoteDocuments("other@example.org"));

            // Deleting d2 by its document id is expected to remove the whole d1/d2 group, since
            // afterwards only the d3 group is left.
            client.DeleteByDocumentId(pair.Documents[1].Id.Value);
            Assert.Equal("d3", client.ReadRemoteDocuments(Account).Single().Documents.Single().TorderelDocumentId);
            client.DeleteByGroupId(client.ReadRemoteDocuments(Account).Single().Id.Value);
            Assert.Empty(client.ReadRemoteDocuments(Account));
        }

        [Fact]
        public void ConnectionCheckerTellsAnsweringFromSilentService()
        {
            var checker = new AgentServiceConnectionChecker(client);
            var answering = checker.GetAgentServiceInformation(settings);
            Assert.True(answering.ConnectionAvailable);
            Assert.Null(answering.LastError);

            Point(settings, TestProfile.FreePort());
            var silent = checker.GetAgentServiceInformation(settings);
            Assert.False(silent.ConnectionAvailable);
            // The exact message text is asserted, so changing the checker's wording breaks this
            // test.
            Assert.Equal("Connection is inavailable", silent.LastError.Message);
        }

        [Fact]
        public void CheckerRejectsUnconfiguredServiceAndOtherProtocolVersion()
        {
            settings.AgentServiceHost = "";
            var unconfigured = new AgentServiceConnectionChecker(client).GetAgentServiceInformation(settings);
            Assert.False(unconfigured.ConnectionAvailable);
            Assert.IsType<NotSupportedException>(unconfigured.LastError);

            using (var other = new OtherVersionService(TestProfile.FreePort()))
            {
                other.Start();
                Point(settings, other.Port);
                var info = new AgentServiceConnectionChecker(client).GetAgentServiceInformation(settings);
                Assert.False(info.ConnectionAvailable);
                // The stub reports version "2" while Constants.AgentService.PROTOCOL_VERSION is
                // "1"; the matching product answer isolates the version as the cause.
                Assert.Equal("Version mismatch", info.LastError.Message);
            }
        }

        [Fact]
        public void FailuresThrowOnSaveAndVersionButAreSwallowedElsewhere()
        {
            var unnamed = Group("d1");
            unnamed.DocumentGroup.LorreTixAccount = null;
            // A group without an account must be refused with an exception rather than stored.
            Assert.Throws<TorderelAgentApiException>(() => client.SaveRemote(unnamed));

            Point(settings, TestProfile.FreePort());
            Assert.Throws<TorderelAgentApiException>(() => client.GetCurrentDataVersion());
            // From here the service is silent: reads give empty results or null, and the deletes
            // and TriggerUpdate pass only by not throwing.
            Assert.Empty(client.ReadRemoteDocuments(Account));
            Assert.Empty(client.GetEvents(Account));
            Assert.Null(client.GetVersion());
            client.DeleteByGroupId(1);
            client.DeleteByDocumentId(1);
            client.TriggerUpdate(Account);
        }

        [Fact]
        public void DeliversEventsOnceAndTriggersAFetch()
        {
            using (var http = new RestClient(service.BaseUrl))
            {
                // The event is posted straight to the stub's own route, bypassing the client, so
                // only GetEvents is under test.
                var post = new RestRequest("stub/events", Method.Post).AddQueryParameter("lorreTixAccount", Account)
                    .AddJsonBody(new Event { EventType = EventType.Warning, Message = "Upload fehlgeschlagen", TorderelDocumentId = "d1" });
                Assert.True(http.Execute(post).IsSuccessful);
            }

            var evt = client.GetEvents(Account).Single();
            Assert.Equal(EventType.Warning, evt.EventType);
            Assert.Equal("d1", evt.TorderelDocumentId);
            Assert.Empty(client.GetEvents(Account));

            var version = client.GetCurrentDataVersion();
            client.TriggerUpdate(Account);
            // TriggerUpdate must raise the data version by exactly one.
            Assert.Equal(version + 1, client.GetCurrentDataVersion());
        }

        /// <summary>An agent service of another protocol version.</summary>
        private class OtherVersionService : StubApi
        {
            /// <summary>
            /// Answers only the product and version routes; the product matches the real stub, so
            /// only the version differs.
            /// </summary>
            public OtherVersionService(int port) : base(port)
            {
                On("GET", "/api/info/product", call => call.Json(AgentServiceApi.Product));
                On("GET", "/api/info/version", call => call.Json("2"));
            }
        }
    }
}
