/*
 * Tests the SQLite document store through DocumentDao, using a new database file for each test
 * instance that Dispose deletes afterwards. Store saves a group, then each document under the
 * group's generated Id, then each document's information under that document's Id, and returns the
 * group with all ids filled in. The tests cover the listing of groups with and without workflows,
 * filtering by account (including differently cased accounts), state and tag updates, and deletes
 * that remove groups together with their documents and information.
 */
using System;
using System.IO;
using System.Linq;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.Storage.Database;
using DE.Zalritec.Torderel.Storage.Models;
using Xunit;

namespace Torderel.Tests
{
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// A GUID in the file name gives each test instance its own database.
        /// </summary>
        private readonly string dbFile = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid() + ".db");
        private readonly DocumentDao dao;

        public StorageTests()
        {
            // The Dao's account decides which groups it lists. The tests pass differently cased
            // forms of it to check matching.
            dao = new DocumentDao(new DBConnector(dbFile)) { LorreTixAccount = "User@Example.org" };
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the file open. Clearing the pools releases it so
            // File.Delete can remove it.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(dbFile);
        }

        // Saves the way the connector's SaveLocal does: group, then documents, then their information.
        private GroupWithDocuments Store(string account, params string[] dmsIds)
        {
            var group = new GroupWithDocuments
            {
                DocumentGroup = new DocumentGroup
                {
                    ClientName = "Client", Created = DateTime.Now, LastUpdate = DateTime.Now, LorreTixToken = "token",
                    LorreTixTokenExpiry = DateTime.Now.AddDays(1), JobType = JobType.Workflow, LorreTixAccount = account
                }
            };
            // The saves must run in this order because each document needs the group's assigned
            // Id, and each information row needs its document's Id.
            Assert.True(dao.SaveOrUpdate(group.DocumentGroup));
            foreach (var id in dmsIds)
            {
                var doc = new Document { DocumentName = id + ".pdf", TorderelDocumentId = id, State = DocumentState.Sending, LastUpdate = DateTime.Now, LorreTixTag = id, GroupId = group.DocumentGroup.Id.Value };
                Assert.True(dao.SaveOrUpdate(doc));
                doc.DocumentInformation = new DocumentInformation { DocumentId = doc.Id.Value, DocumentName = id + ".docx", DocumentFileId = "f" + id, FileSize = 42 };
                Assert.True(dao.SaveOrUpdate(doc.DocumentInformation));
                group.Documents.Add(doc);
            }
            return group;
        }

        [Fact]
        public void StoresGroupListsOpenWorkflowsUpdatesStateAndDeletes()
        {
            var group = Store("user@example.org", "d1", "d2");
            // Without workflow ids, the group shows up among groups without a workflow and not
            // among open workflows.
            Assert.Equal(group.DocumentGroup.Id, dao.ListDocGroupsWithoutLorreTixWorkflow().Single().Id);
            Assert.Empty(dao.ListOpenWorkflows());

            foreach (var doc in group.Documents)
            {
                doc.LorreTixWorkflowId = "wf-" + doc.TorderelDocumentId;
                doc.State = DocumentState.WaitOnCompletion;
                Assert.True(dao.SaveOrUpdate(doc));
            }
            // Once each document has a workflow id and the WaitOnCompletion state, the group
            // counts as an open workflow.
            var open = dao.ListOpenWorkflows().Single();
            var read = dao.PopulateDocumentsV2(open);
            Assert.Equal(new[] { "wf-d1", "wf-d2" }, read.Documents.Select(d => d.LorreTixWorkflowId).OrderBy(x => x));
            Assert.Equal("fd2", read.Documents.Single(d => d.TorderelDocumentId == "d2").DocumentInformation.DocumentFileId);

            var first = read.Documents[0];
            first.State = DocumentState.Complete;
            dao.SaveOrUpdate(first);
            Assert.Equal(DocumentState.Complete, dao.GetDocumentsForGroup(open).Single(d => d.Id == first.Id).State);
            // With one document Complete and the other still waiting, the group stays in the open
            // list.
            Assert.Single(dao.ListOpenWorkflows());

            // Deleting by group id also removes the group's documents and their information.
            dao.DeleteByGroupId(open.Id.Value);
            Assert.Empty(dao.ListAllDocumentGroups());
            Assert.Empty(dao.GetDocumentsForGroup(open));
            Assert.Null(dao.GetDocumentInformation(first.Id.Value));
        }

        [Fact]
        public void ListsOnlyOwnAndUnassignedGroupsAfterReopenWithLocalTimes()
        {
            var mine = Store("User@Example.org", "d1");
            Store("other@example.org", "d2");
            var shared = Store(null, "d3");

            // A second Dao on the same file acts like a restart. Groups of the other account are
            // left out and the group with a null account is included. The account comes back
            // lowercased, and Created comes back as the same local time.
            var reopened = new DocumentDao(new DBConnector(dbFile)) { LorreTixAccount = "USER@example.org" };
            var groups = reopened.ListAllDocumentGroups().ToList();
            Assert.Equal(new[] { mine.DocumentGroup.Id, shared.DocumentGroup.Id }, groups.Select(g => g.Id).OrderBy(i => i));
            var read = groups.Single(g => g.Id == mine.DocumentGroup.Id);
            Assert.Equal("user@example.org", read.LorreTixAccount);
            Assert.Equal(mine.DocumentGroup.Created, read.Created);
            Assert.Equal(DateTimeKind.Local, read.Created.Kind);
        }

        [Fact]
        public void AllAccountsDaoListsOpenWorkflowsOfEveryAccountButNotFinishedOnes()
        {
            var open = Store("a@example.org", "d1");
            var done = Store("b@example.org", "d2");
            foreach (var (group, state) in new[] { (open, DocumentState.WaitOnCompletion), (done, DocumentState.Complete) })
            {
                group.Documents[0].LorreTixWorkflowId = "wf";
                group.Documents[0].State = state;
                dao.SaveOrUpdate(group.Documents[0]);
            }

            // The all-accounts Dao lists the waiting group of any account but not the completed
            // one. The user-bound dao lists neither, since both belong to other accounts.
            var all = new AllAccountsDocumentDao(new DBConnector(dbFile)).ListOpenWorkflows();
            Assert.Equal(open.DocumentGroup.Id, all.Single().Id);
            Assert.Empty(dao.ListOpenWorkflows());
        }

        [Fact]
        public void UpdateKeepsChangedTag()
        {
            var doc = Store("user@example.org", "d1").Documents[0];
            doc.LorreTixTag = "changed";
            Assert.True(dao.SaveOrUpdate(doc));
            // A group carrying only an Id is enough for this lookup.
            Assert.Equal("changed", dao.GetDocumentsForGroup(new DocumentGroup { Id = doc.GroupId }).Single().LorreTixTag);
        }

        [Fact]
        public void DeleteByDocumentIdRemovesWholeGroupAndRefusesUnknownIds()
        {
            var group = Store("user@example.org", "d1", "d2");
            var kept = Store("user@example.org", "d3");

            // Deleting by one document's id removes its whole group, sibling d1 included, and
            // leaves the other group. Deleting again by the removed sibling's id throws
            // ArgumentException.
            dao.DeleteByDocumentId(group.Documents[1].Id.Value);
            Assert.Empty(dao.GetDocumentsForGroup(group.DocumentGroup));
            Assert.Equal(kept.DocumentGroup.Id, dao.ListAllDocumentGroups().Single().Id);
            Assert.Throws<ArgumentException>(() => dao.DeleteByDocumentId(group.Documents[0].Id.Value));
        }
    }
}
