/*
 * Exercises the TorderelLib API classes through one TorderelConnectionFactory against a local DMS
 * test server started on a free port. The constructor builds settings that point at that server
 * and a factory with the default credential provider. Each test either creates the API objects it
 * needs from the factory, reads data and checks the mapped models, or checks how
 * TorderelResponseValidator and the exception types turn failures into ErrorContext values. xUnit
 * builds a new instance per test, so server, settings and factory are never shared between tests,
 * and Dispose stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Api;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Model;
using DE.Zalritec.Torderel.TorderelLib.Models;
using RestSharp;
using Servers;
using Xunit;

namespace Torderel.Tests
{
    /// <summary>
    /// TorderelLib through TorderelConnectionFactory against the DMS stand-in.
    /// </summary>
    public class TorderelLibTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own server on a port that was free a moment earlier, so
        /// tests never reach another test's server.
        /// </summary>
        private readonly StubApi dms = new DmsApi(TestProfile.FreePort()).Start();
        private readonly SettingsModel settings;
        private readonly TorderelConnectionFactory factory;

        public TorderelLibTests()
        {
            settings = new SettingsModel
            {
                TorderelConnectProtocol = "http://",
                TorderelConnectHost = "127.0.0.1",
                TorderelConnectPort = dms.Port.ToString(),
                TorderelConnectTrustAllSSLCerts = true
            };
            // The default provider takes its credentials from the same settings, which is the path
            // the sign-in theory replaces with Credentials.
            factory = new TorderelConnectionFactory(settings, new DefaultTorderelCredentialProvider(settings));
        }

        public void Dispose() => dms.Dispose();

        /// <summary>
        /// Always reports saved credentials and signs in as "dms-user" with the given password, so
        /// a single test can send a right or a wrong password.
        /// </summary>
        private class Credentials : ITorderelCredentialProvider
        {
            private readonly string password;
            public Credentials(string password) => this.password = password;
            public bool HasSavedCredentials => true;
            public NetworkCredential GetCredentials() => new NetworkCredential("dms-user", password);
        }

        [Fact]
        public void ReadsClientWithAddresseeAndCommunicationData()
        {
            var clients = new ClientApi(factory);
            var client = clients.ClientsGet(filter: "number eq 10002").Single();
            Assert.Equal("Erika Beispiel", clients.ClientsClientIdGet(client.Id).Name);

            // expand "*" asks for the addressee with its details, which are where the mail
            // addresses, phone numbers and their comments come from.
            var addressee = new AddresseeApi(factory).AddresseesAddresseeIdGet(client.NaturalPersonId, expand: "*");
            var info = new AddressInformation(AddressScope.CLIENT, addressee, true);

            Assert.Equal(("Erika", "Beispiel", "a-1"), (info.FirstName, info.Surname, info.AddresseeId));
            // The order is the order the server lists them in, so a change in sorting inside
            // AddressInformation shows up here.
            Assert.Equal(new[] { "erika@beispiel.example", "erika.privat@beispiel.example" }, info.MailAddresses);
            Assert.Equal(new[] { "+49 171 7654321", "089 1234567" }, info.PhoneNumbers);
            // Comments are keyed by the mail address or number they belong to.
            Assert.Equal("bevorzugt", info.AddressComments["erika@beispiel.example"]);
        }

        [Fact]
        public void ReadsActiveEmployeesOfOrganizationAndEstablishment()
        {
            var employees = new EmployeeApi(factory);
            // With an establishment only e-1 matches; with null the establishment filter is
            // dropped and both employees of org-1 come back.
            Assert.Equal(new[] { "e-1" }, employees.GetEmployees("org-1", "est-1").Select(e => e.Id));
            Assert.Equal(new[] { "e-1", "e-2" }, employees.GetEmployees("org-1", null).Select(e => e.Id));
            Assert.Equal(Employee.StatusEnum._1, employees.EmployeesEmployeeIdGet("e-3").Status);
        }

        [Fact]
        public void ReadsRelationshipsAndStandardRelationshipTypes()
        {
            var api = new RelationshipApi(factory);
            var relationship = api.RelationshipsGet(filter: "has_addressee_id eq a-10").Single();
            // IsAddresseeType is nullable; .Value makes the test fail if the relationship arrives
            // without a type.
            Assert.Equal(("Geschäftsführer", "a-11", "Max Muster", Relationship.IsAddresseeTypeEnum._1),
                (relationship.Name, relationship.IsAddresseeId, relationship.IsAddresseeDisplayName, relationship.IsAddresseeType.Value));
            Assert.Equal(new[] { "Geschäftsführer", "Ehegatte" }, api.RelationshipTypesGet().Select(t => t.Name));
        }

        [Fact]
        public void ReadsResponsibilitiesPerClientPerEmployeeAndAll()
        {
            var clients = new ClientApi(factory);
            // Three for one client, two areas for one employee, four in total: each call hits a
            // different endpoint, and all of them must reach the server.
            Assert.Equal(3, clients.ClientsClientIdResponsibilitiesGet("c-1").Count);
            Assert.Equal(new[] { "Jahresabschluss", "Einkommensteuer" },
                clients.ResponsibilitiesGetForEmployee("e-2").Select(r => r.AreaOfResponsibilityName));
            Assert.Equal(4, new ResponsibilityApi(factory).GetResponsibilities().Count);
        }

        [Fact]
        public void ReadsLawFileAndItsParties()
        {
            var law = new LawApi(factory);
            var file = law.GetFile("lf-1");
            Assert.Equal(("2024/0001", "e-1", true, 2), (file.FileNumber, file.CaseHandlers[0].EmployeeId, file.CaseHandlers[0].PrimaryCaseHandler, file.Partner.Number));

            var parties = law.GetParties("lf-1");
            Assert.Equal(new[] { "Mandant", "Gegner" }, parties.Select(p => p.PartyRole.Name));
            Assert.Equal("a-11", parties[0].IndirectParties.Single().AddresseeId);
            // Assert.Throws checks the exact type, so LawApi must raise a plain Exception whose
            // message contains "NotFound", unlike EmployeeApi's typed not-found exception.
            Assert.Contains("NotFound", Assert.Throws<Exception>(() => law.GetFile("lf-9")).Message);
        }

        [Fact]
        public void ReadsOrderAndGivesEmptyOrderWhenNoneMatches()
        {
            var api = new OrderManagementApi(factory);
            var order = api.GetOrder("4711", "2024");
            Assert.Equal(("e-1", null, "e-2", "e-1"), (order.ResponsibleId1, order.ResponsibleId2, order.PartnerId, order.ClientResponsibleId));

            // Year 2023 has no order; GetOrder then returns an order with empty fields instead of
            // null or an exception.
            var none = api.GetOrder("4711", "2023");
            // The chain of ?? is null only when all three ids are null.
            Assert.Null(none.ResponsibleId1 ?? none.PartnerId ?? none.ClientResponsibleId);
        }

        [Fact]
        public void ReadsVersionDmsInfoLawHealthAndDomains()
        {
            var versions = new VersionApi(factory);
            Assert.Equal("Torderel DMS API stand-in 1.0", versions.VersionGet().VersionName);
            Assert.Equal(("DMS", "7.0"), (versions.DmsVersionGet().Feature, versions.DmsVersionGet().Version));
            Assert.True(new LawApi(factory).TestEndpoint());
            Assert.Contains(new DomainsApi(factory).GetDomainInformation(), d => d.Name == "Akten" && d.DomainName == "Akten");
        }

        [Fact]
        public void MissingEmployeeRaisesNotFoundAndMissingClientIsNull()
        {
            // A missing employee throws a typed not-found error, while a missing client comes back
            // as null; callers must handle both styles.
            var e = Assert.Throws<NotFoundByTorderelException>(() => new EmployeeApi(factory).EmployeesEmployeeIdGet("e-9"));
            Assert.Equal(ErrorContext.TORDEREL_NOT_FOUND, e.ErrorContext);
            Assert.Null(new ClientApi(factory).ClientsClientIdGet("c-9"));
        }

        [Theory]
        [InlineData("dms-password", null)]
        [InlineData("wrong", ErrorContext.TORDEREL_AUTH_ERROR)]
        public void BasicSignInIsSentAndRefusalIsAnAuthenticationError(string password, ErrorContext? expected)
        {
            // A new factory with a fixed password, so only the sign-in differs from the shared
            // factory.
            var api = new VersionApi(new TorderelConnectionFactory(settings, new Credentials(password)));
            var e = Record.Exception(() => api.VersionGet());
            // With the right password no exception is recorded and the expected value is null;
            // with "wrong" the exception must be a TorderelApiException carrying the auth error,
            // and any other type fails the cast.
            Assert.Equal(expected, e == null ? (ErrorContext?)null : ((TorderelApiException)e).ErrorContext);
        }

        [Theory]
        [InlineData("documents/d-9", true)]      // the DMS answers that the document does not exist
        [InlineData("no-such-endpoint", false)]  // a 404 without Request-Id does not come from the API
        public void NotFoundComesFromTheApiOnlyWithRequestId(string resource, bool fromApi)
        {
            // A raw request through the factory's client, so the validator sees the response
            // before any API class maps it.
            var response = factory.GetDmsClient().Execute<object>(new RestRequest(resource));
            var e = Assert.ThrowsAny<TorderelApiException>(() => TorderelResponseValidator.Validate(response));
            // Both cases carry TORDEREL_NOT_FOUND; only the type tells whether the API itself
            // answered.
            Assert.Equal((fromApi, ErrorContext.TORDEREL_NOT_FOUND), (e is NotFoundByTorderelException, e.ErrorContext));
        }

        [Fact]
        public void OtherFailuresGetTheirContextAndMessage()
        {
            // The server rejects the "gt" operator; its error text, ending in CRLF, becomes the
            // exception message unchanged.
            var badFilter = Assert.Throws<TorderelApiException>(() => new ClientApi(factory).ClientsGet(filter: "number gt 1"));
            Assert.Equal((ErrorContext.TORDEREL_ERROR_BY_API, "Ungültiger Filter: number gt 1\r\n"), (badFilter.ErrorContext, badFilter.Message));

            // as RestSharp reports a 403
            var forbidden = new RestResponse(new RestRequest()) { StatusCode = HttpStatusCode.Forbidden, ResponseStatus = ResponseStatus.Error };
            // Built by hand, because the validator has to map a 403 that RestSharp marks as an
            // error and not only a completed call.
            Assert.Equal(ErrorContext.TORDEREL_ACCESS_DENIED, Assert.Throws<TorderelApiException>(() => TorderelResponseValidator.Validate(forbidden)).ErrorContext);

            // A port that was freed just before has nothing listening, and because the factory
            // reads the settings on each call, the next call fails to connect.
            settings.TorderelConnectPort = TestProfile.FreePort().ToString();
            var unreachable = Assert.Throws<TorderelApiException>(() => new VersionApi(factory).VersionGet());
            Assert.Equal(ErrorContext.TORDEREL_COMMUNICATION_ERROR, unreachable.ErrorContext);

            // Description "A" with messages "A" and "B" yields "A\r\nB", so the text of the
            // description appears only once.
            var error = new Error { ErrorDescription = "A", AdditionalMessages = new[] { new AdditionalMessage("1", "A"), new AdditionalMessage("2", "B") }.ToList() };
            Assert.Equal("A\r\nB", new TorderelApiException(error, ErrorContext.TORDEREL_ERROR_BY_API).Message);
            Assert.Equal("Das Dokument ist ausgecheckt",
                new TorderelDocumentException(TorderelDocumentException.TorderelDocumentExceptionReason.CHECKED_OUT, ErrorContext.IGNORE).Message);
        }

        [Theory]
        [InlineData("Muster, Hans", "Muster", "Hans")]
        [InlineData("Beispiel GmbH", "Beispiel GmbH", null)]
        [InlineData("A, B, C", "A", "B, C")]
        public void EmployeeNameSplitsAtTheFirstComma(string name, string surname, string firstName)
        {
            // Only the name matters here; the split puts the part before the first comma in
            // Surname and the trimmed rest in FirstName, or null when there is no comma.
            var info = new AddressInformation(new Employee { Id = "e", Name = name, Email = "e@x.example" }, AddressScope.INSTITUTION);
            Assert.Equal((surname, firstName), (info.Surname, info.FirstName));
        }

        [Fact]
        public void EmployeeWithPersonTakesPersonNamesAndPrivateMailOnlyOnRequest()
        {
            var employee = new EmployeeApi(factory).EmployeesEmployeeIdGet("e-1");
            var person = new AddresseeApi(factory).AddresseesAddresseeIdGet(employee.NaturalPersonId, expand: "*");

            // Roles "Lohn", "Lohn", "FiBu" join to "Lohn, FiBu": duplicates drop out and the first
            // order stays.
            var withoutPrivate = new AddressInformation(employee, person, new[] { "Lohn", "Lohn", "FiBu" }, AddressScope.INSTITUTION, false);
            // With the last argument false only the office mail is kept, and the names come from
            // the person instead of the employee name.
            Assert.Equal(new[] { "hans.muster@kanzlei.example" }, withoutPrivate.MailAddresses);
            Assert.Equal(("Hans", "Muster", "e-1", "a-2", "Lohn, FiBu"),
                (withoutPrivate.FirstName, withoutPrivate.Surname, withoutPrivate.EmployeeId, withoutPrivate.AddresseeId, withoutPrivate.RolesJoined));

            var withPrivate = new AddressInformation(employee, person, new string[0], AddressScope.INSTITUTION, true);
            // With true the private mail of the person comes first, then the office mail.
            Assert.Equal(new[] { "hans@muster.example", "hans.muster@kanzlei.example" }, withPrivate.MailAddresses);
        }

        [Fact]
        public void DetailsWithTheSameListItemsAreOneKey()
        {
            var item = new Consideration();
            // Two separate list instances holding the same item must give equal Detail hashes and
            // Equals, otherwise Contains fails.
            var details = new HashSet<Detail> { new Detail(considerations: new List<Consideration> { item }) };
            Assert.Contains(new Detail(considerations: new List<Consideration> { item }), details);
        }

        [Fact]
        public void DocumentInfoWithLinkedDocumentIsSerializable()
        {
            var info = new DocumentInfo { Id = "d-1", IsAttachment = true, LinkedDocumentInfo = new LinkedDocumentInfo { Id = "d-2", FileExtension = "pdf" } };
            using (var stream = new MemoryStream())
            {
                // BinaryFormatter needs DocumentInfo and LinkedDocumentInfo to be serializable;
                // the nested Id surviving the round trip proves the link is written too.
                new BinaryFormatter().Serialize(stream, info);
                stream.Position = 0;
                Assert.Equal("d-2", ((DocumentInfo)new BinaryFormatter().Deserialize(stream)).LinkedDocumentInfo.Id);
            }
        }
    }
}
