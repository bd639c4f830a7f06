/*
 * Exercises the connector's DMS side against a local DmsApi server that starts on a free port with
 * its seed data. The constructor points the shared settings at that server over plain HTTP and
 * builds the factory, domain service and TorderelConnector in the same way for every test. Tests
 * read and write through the connector and the address readers, then check what the server holds
 * through its documents endpoint. Names flattens each address into "first last|scope|roles|mails"
 * so that whole recipient lists can be compared in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Api;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Models;
using Newtonsoft.Json.Linq;
using Servers;
using TorderelConnectorService;
using TorderelConnectorService.Exceptions;
using TorderelConnectorService.Torderel;
using Xunit;

namespace Torderel.Tests
{
    /// <summary>
    /// TorderelConnectorService's DMS side (documents, recipients, responsibilities, domains, connection check) against
    /// the DMS stand-in with its seed, joined as the connector's AppStartup and AgentWorker do.
    /// </summary>
    public class DmsConnectorTests : IDisposable
    {
        /// <summary>
        /// Content uploaded as the signed version; UploadsSignedFileAsNewVersionAndAsNewDocument
        /// expects to download these bytes back.
        /// </summary>
        private static readonly byte[] Signed = Encoding.ASCII.GetBytes("%PDF-1.4 signed\n%%EOF\n");

        private readonly TestProfile profile = new TestProfile();
        private readonly DmsApi dms = new DmsApi(TestProfile.FreePort());
        private readonly SettingsModel settings;
        private readonly TorderelConnectionFactory factory;
        private readonly DomainsService domains;
        private readonly TorderelConnector connector;

        public DmsConnectorTests()
        {
            dms.Start();
            settings = SettingsService.GetInstance().Settings;
            settings.TorderelConnectProtocol = "http";
            settings.TorderelConnectHost = "127.0.0.1";
            settings.TorderelConnectPort = dms.Port.ToString();
            // Both extractions are switched on so that the address readers also return
            // organisation and order-management recipients.
            settings.EnableOrganizationExtraction = settings.EnableOrderManagementExtraction = true;
            factory = new TorderelConnectionFactory(settings, new DefaultTorderelCredentialProvider(settings));
            domains = new DomainsService(factory);
            connector = new TorderelConnector(factory, domains);
        }

        public void Dispose()
        {
            dms.Dispose();
            profile.Dispose();
        }

        private JObject Document(string id) =>
            JObject.Parse(new WebClient { Encoding = Encoding.UTF8 }.DownloadString(dms.BaseUrl + "torderel/api/dms/v2/documents/" + id));

        /// <summary>
        /// A missing surname still leaves the separating space, as in "Lisa |PREDEFINED||", and
        /// empty role or mail lists give empty fields.
        /// </summary>
        private static string[] Names(IEnumerable<AddressInformation> addresses) =>
            addresses.Select(a => $"{a.FirstName} {a.Surname}|{a.AddressScope}|{string.Join(",", a.Roles)}|{string.Join(",", a.MailAddresses)}").ToArray();

        [Fact]
        public void LoadsTheDocumentsOfARequest()
        {
            // Loading by structure item and loading the whole document give different customer
            // identifiers for the same document.
            var byItem = connector.GetDocumentInfo("d-1", "s-1", true).Single();
            var whole = connector.GetDocumentInfos("d-1", false).Single();

            Assert.Equal(("Vertrag", "pdf", "f-1", "c-1", "1001", "4711", "2024"),
                (byItem.SelectedFilename, byItem.FileExtension, byItem.DocumentFileId, byItem.ClientId, byItem.DmsNumber, byItem.OrderId, byItem.OrderYear));
            Assert.True(byItem.IsClientAddressesSupported);
            Assert.Equal(("s-1", "Vertrag.pdf"), (whole.StructureItemId, whole.OriginalFilename));
            Assert.NotEqual(byItem.LorreTixCustomerIdentifier, whole.LorreTixCustomerIdentifier);
        }

        [Fact]
        public void DownloadsTheContent()
        {
            var document = connector.GetDocumentInfos("d-1", true).Single();

            connector.DownloadDocumentContents(document);

            Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(document.FileContent));
        }

        [Fact]
        public void UploadsSignedFileAsNewVersionAndAsNewDocument()
        {
            // The signed file replaces the content of item s-1, and the report is added as a
            // further item of d-1.
            Assert.True(connector.UpdateDocument("d-1", "s-1", "Vertrag signiert.pdf", Signed));
            Assert.True(connector.TryAddNewDocument("d-1", Signed, "Vertrag - Report.pdf"));

            var items = connector.GetDocumentInfos("d-1", false);
            Assert.Equal(new[] { "Vertrag signiert", "Vertrag - Report" }, items.Select(i => i.SelectedFilename));
            // Passing true lists the original file names again, while false shows the uploaded
            // ones, with the old name kept as AlternativeFilename.
            Assert.Equal(new[] { "Vertrag", "Vertrag" }, connector.GetDocumentInfos("d-1", true).Select(i => i.SelectedFilename));
            Assert.Equal("Vertrag.pdf", items[0].AlternativeFilename);
            Assert.Equal(new[] { "Vertrag signiert.pdf", "Vertrag - Report.pdf" }, connector.GetFilenames("d-1"));
            connector.DownloadDocumentContents(items[0]);
            Assert.Equal(Signed, items[0].FileContent);
        }

        [Fact]
        public void SetsStateAddsNoteAndDispatcherInformation()
        {
            Assert.True(connector.UpdateDocumentState("d-1", "Unterschrieben"));
            // The first comment asks for a popup and the second does not, yet the popup flag
            // remains true on the note.
            Assert.True(connector.TryAddComment("d-1", new[] { "A", "B" }, true));
            Assert.True(connector.TryAddComment("d-1", new[] { "C" }, false));
            Assert.True(connector.TryAddDispatcherInformation("d-1", "Workflow 4711"));

            var document = Document("d-1");
            Assert.Equal(3, (int)document["document_state"]["id"]);
            // The later comment C comes first, and each comment is separated from the next by a
            // blank line: C, then A and B joined as one block.
            Assert.Equal("C\r\n\r\nA\r\n\r\nB", (string)document["note"]["text"]);
            Assert.True((bool)document["note"]["popup"]);
            Assert.Equal("Workflow 4711", (string)document["dispatcher_information"].Single()["message"]);
        }

        [Fact]
        public void RefusedWritesReportFalse()
        {
            // An unknown state, an unknown structure item, the checked-out d-2 and the missing d-9
            // each give false rather than an exception.
            Assert.False(connector.UpdateDocumentState("d-1", "Unbekannt"));
            Assert.False(connector.UpdateDocument("d-1", "s-9", "x.pdf", Signed));
            Assert.False(connector.TryAddNewDocument("d-2", Signed, "x.pdf"));
            Assert.False(connector.TryAddDispatcherInformation("d-9", "x"));
            Assert.False(connector.TryAddComment("d-9", new[] { "x" }, false));
            // Null content is the one refused write that throws instead of returning false.
            Assert.Throws<ArgumentNullException>(() => connector.UpdateDocument("d-1", "s-1", "x.pdf", null));
            Assert.Null(Document("d-1")["dispatcher_information"]);
        }

        [Fact]
        public void RefusesLockedOrMissingDocuments()
        {
            var locked = Assert.Throws<TorderelDocumentException>(() => connector.GetDocumentInfos("d-2", true));
            // A checked-out document is refused with reason CHECKED_OUT; a missing item and a
            // missing document have their own exception types.
            Assert.Equal(TorderelDocumentException.TorderelDocumentExceptionReason.CHECKED_OUT, locked.Reason);
            Assert.Throws<DocumentNotFoundException>(() => connector.GetDocumentInfo("d-1", "s-9", true));
            Assert.Throws<NotFoundByTorderelException>(() => connector.GetDocumentInfos("d-9", true));
            Assert.Throws<NullReferenceException>(() => connector.GetDocumentInfo(" ", "s-1", true));
        }

        [Fact]
        public void BuildsRecipientsForClientOrderAndLawFile()
        {
            var reader = new TorderelAddressesReader(connector, new TorderelDataExtractor(connector, settings), domains, settings);
            var document = connector.GetDocumentInfo("d-1", "s-1", true).Single();

            // Client scope lists the responsible staff by their responsibilities, followed by the
            // client's contact with its relationship.
            Assert.Equal(new[]
            {
                "Hans Muster|INSTITUTION|Finanzbuchhaltung,Lohn|hans.muster@kanzlei.example",
                "Petra Partner|INSTITUTION|Jahresabschluss|petra.partner@kanzlei.example",
                "Max Muster|CLIENT|Geschäftsführer|max@muster.example",
            }, Names(reader.GetByOrganizationAndAddressees(document)));
            // Order scope merges the roles and the mail addresses of the same person into one
            // entry.
            Assert.Equal(new[]
            {
                "Hans Muster|ORDER_MANAGEMENT|Auftragsverantwortlicher 1,Mandatsverantwortung|hans.muster@kanzlei.example,hans@muster.example",
                "Petra Partner|ORDER_MANAGEMENT|Partner|petra.partner@kanzlei.example",
            }, Names(reader.GetAddressesForOrder(document)));
            // A law file is looked up by the ClientId alone and lists internal staff first, then
            // the parties.
            Assert.Equal(new[]
            {
                "Hans Muster|LAW_FILE_INTERNAL|Sachbearbeiter|hans@muster.example,hans.muster@kanzlei.example",
                "Petra Partner|LAW_FILE_INTERNAL|Partner|petra.partner@kanzlei.example",
                "Erika Beispiel|LAW_FILE_PARTY|Mandant|erika@beispiel.example,erika.privat@beispiel.example",
                "Max Muster|LAW_FILE_PARTY|Ehegatte|max@muster.example",
            }, Names(reader.GetAddressesForLawFile(new DocumentInfo { ClientId = "lf-1" })));
        }

        [Fact]
        public void OrderRoleOfUnknownEmployeeIsSkipped()
        {
            // Copies the default seed with the order partner pointing at e-9, an employee that the
            // seed does not contain, and serves it from a second server.
            var seed = JObject.Parse(File.ReadAllText(DmsApi.DefaultSeed));
            seed["orders"][0]["order_partner_id"] = "e-9";
            File.WriteAllText(Path.Combine(profile.Root, "dms-seed.json"), seed.ToString());
            using (var other = new DmsApi(TestProfile.FreePort(), Path.Combine(profile.Root, "dms-seed.json")))
            {
                other.Start();
                // The connector built in the constructor is expected to follow the changed port in
                // settings, so the reader below queries the second server.
                settings.TorderelConnectPort = other.Port.ToString();
                var reader = new TorderelAddressesReader(connector, new TorderelDataExtractor(connector, settings), domains, settings);

                // Petra Partner's partner role is dropped, and only the first order role remains.
                Assert.Equal(new[] { "Hans Muster|ORDER_MANAGEMENT|Auftragsverantwortlicher 1,Mandatsverantwortung|hans.muster@kanzlei.example,hans@muster.example" },
                    Names(reader.GetAddressesForOrder(connector.GetDocumentInfo("d-1", "s-1", true).Single())));
            }
        }

        [Fact]
        public void ExcludedRelationsAreDroppedWithAddressesLeftWithoutRole()
        {
            // Relations are matched without regard to case, since "lohn" removes Lohn; Max Muster,
            // whose only relation is excluded, disappears completely.
            settings.ExcludedTorderelRelations = new List<string> { "lohn", "Geschäftsführer" };
            var reader = new TorderelAddressesReader(connector, new TorderelDataExtractor(connector, settings), domains, settings);

            var addresses = reader.GetByOrganizationAndAddressees(connector.GetDocumentInfo("d-1", "s-1", true).Single());

            Assert.Equal(new[] { "Hans Muster|INSTITUTION|Finanzbuchhaltung|hans.muster@kanzlei.example", "Petra Partner|INSTITUTION|Jahresabschluss|petra.partner@kanzlei.example" }, Names(addresses));
        }

        [Fact]
        public void ReadsCustomRecipientsFromCsv()
        {
            Directory.CreateDirectory(PathNames.RoamingApplicationDir);
            // The header row is skipped, fields are trimmed (" Karl " becomes "Karl"), and a row
            // holding only a first name still becomes an entry.
            File.WriteAllLines(PathNames.LocalRoamingCustomAddresseesSource, new[] { "Mail,Vorname,Nachname,Mobil", "karl@kunde.example, Karl ,Kunde,0171 2345678", ",Lisa" });

            var custom = new CustomAddresseesReader().GetCustomAddressees();

            Assert.Equal(new[] { "Karl Kunde|PREDEFINED||karl@kunde.example", "Lisa |PREDEFINED||" }, Names(custom));
            Assert.Equal("0171 2345678", custom[0].PhoneNumbers.Single());
            var reader = new TorderelAddressesReader(connector, new TorderelDataExtractor(connector, settings), domains, settings);
            // Custom recipients are appended to the DMS ones, and the reader gives the mobile
            // number in international form, +491712345678.
            Assert.Contains("+491712345678", reader.GetByOrganizationAndAddressees(connector.GetDocumentInfo("d-1", "s-1", true).Single()).Last().PhoneNumbers);
        }

        [Fact]
        public void LoadsResponsibilities()
        {
            var service = new ResponsibilityService(new ResponsibilityApi(factory));
            var finished = new ManualResetEventSlim();
            service.OnUpdatedFinished += finished.Set;

            // The update runs in the background; the test waits up to 20 seconds for
            // OnUpdatedFinished before reading the list.
            service.UpdateAsync();

            Assert.True(finished.Wait(20000));
            Assert.Equal(new[] { "Finanzbuchhaltung", "Lohn", "Jahresabschluss", "Einkommensteuer" }, service.Responsibilities);
        }

        [Theory]
        [InlineData("Kanzlei", true, false)]
        [InlineData("Akten", false, true)]
        [InlineData("Privat", false, false)]
        public void DomainDecidesWhichAddressesApply(string domain, bool client, bool law)
        {
            // A domain that supports client addresses also supports order management, so one flag
            // covers both in the expected tuple.
            Assert.Equal((client, law, client), (domains.ClientAddressesSupported(domain), domains.LawAddressesSupported(domain), domains.OrderManagementSupported(domain)));
            // Offline only the built-in client domains are known.
            Assert.Equal(client, DomainsService.OfflineDomainsService.ClientAddressesSupported(domain));
            Assert.False(DomainsService.OfflineDomainsService.LawAddressesSupported(domain));
        }

        [Fact]
        public void ConnectionCheckOfReachableDms()
        {
            var info = TorderelConnectionChecker.GetDmsInformation(settings);

            Assert.True(info.TorderelConnectAvailable && info.TorderelDmsConnectAvailable && info.DmsInstalled && info.LawApiAvailable);
            Assert.True(info.StatusSupported && info.RevisionsSupported);
            Assert.Equal("7.0", info.Version);
            // The status values start with an empty entry.
            Assert.Equal(new[] { "", "Abgelehnt", "Entwurf", "In Unterschrift", "Unterschrieben" }, info.StatusValues);
            Assert.Equal(new[] { "Geschäftsführer", "Ehegatte" }, info.Relationships);
            Assert.Null(info.LastError);
            Assert.True(TorderelConnectionChecker.DoTorderelConnectionCheck(settings));
        }

        [Fact]
        public void ConnectionCheckOfUnreachableDms()
        {
            // A freshly taken free port has no listener, so every request fails with a connection
            // error.
            settings.TorderelConnectPort = TestProfile.FreePort().ToString();

            var info = TorderelConnectionChecker.GetDmsInformation(settings);

            // The lookup records the failure in LastError and returns empty values, while
            // DoTorderelConnectionCheck throws that same exception type.
            Assert.False(info.TorderelConnectAvailable || info.TorderelDmsConnectAvailable || info.StatusSupported);
            Assert.IsType<TorderelApiException>(info.LastError);
            Assert.Empty(info.StatusValues);
            Assert.Throws<TorderelApiException>(() => TorderelConnectionChecker.DoTorderelConnectionCheck(settings));
            settings.TorderelConnectHost = " ";
            // With a blank host the lookup records no error.
            Assert.Null(TorderelConnectionChecker.GetDmsInformation(settings).LastError);
        }
    }
}
