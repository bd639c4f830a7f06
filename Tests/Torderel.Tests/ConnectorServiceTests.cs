/*
 * Exercises the connector's LorreTix side by starting a local LorreTixApi server on a free port
 * for each test and pointing the shared settings at it. The connection factory is reset before and
 * after each test so no session carries over. The token the services would open in a browser is
 * captured through a log4net memory appender attached to the LorreTixService logger. Tests sign in
 * through LoginService, build a LorreTixService from it, and check the results both through the
 * service and through the server's own stub/workflows endpoints.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TelbeLia.Api_v20;
using DE.Zalritec.Torderel.TelbeLia.Exceptions;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.TorderelLib.Models;
using License;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using Servers;
using TorderelConnectorService;
using TorderelConnectorService.Login;
using TorderelConnectorService.Model;
using TorderelConnectorService.Update;
using Update;
using Xunit;

namespace Torderel.Tests
{
    /// <summary>
    /// TorderelConnectorService's LorreTix side (sign-in, signatures, workflows, signature levels, licence, update) against
    /// the LorreTix stand-in, joined as the connector's AppStartup and PrivoLia do.
    /// </summary>
    public class ConnectorServiceTests : IDisposable
    {
        /// <summary>
        /// Default user for SignedIn and the creator of every WorkflowData that Data builds.
        /// </summary>
        private const string Creator = "creator@kanzlei.example";
        /// <summary>
        /// Smallest byte sequence the tests treat as a PDF; the finished-workflow test expects to
        /// download these exact bytes back.
        /// </summary>
        private static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");

        /// <summary>
        /// Supplies the temporary root where the update feed and its signature are written; it is
        /// disposed last in Dispose.
        /// </summary>
        private readonly TestProfile profile = new TestProfile();
        private readonly LorreTixApi api;
        private readonly SettingsModel settings;
        /// <summary>
        /// Credential store used by LoginService; SavedCredentialsSignIn writes to it and
        /// LogoutDeletesSavedCredentials expects it to be empty afterwards.
        /// </summary>
        private readonly WindowsStoreCredentialProvider credentials = new WindowsStoreCredentialProvider();
        private readonly LoginService login;
        /// <summary>
        /// Collects the service's log events so that Start can read the browser address and
        /// RefusedIntentCreatesNothing can check that no browser start was logged.
        /// </summary>
        private readonly MemoryAppender logged = new MemoryAppender();

        public ConnectorServiceTests()
        {
            // The server serves updates.json from the profile root, so
            // UpdateFeedFailingVerificationIsRefused can replace the feed by writing that file.
            api = new LorreTixApi(TestProfile.FreePort(), Path.Combine(profile.Root, "updates.json"));
            api.Start();
            settings = SettingsService.GetInstance().Settings;
            TestProfile.UseLorreTix(settings, api);
            // BaseUrl ends in a slash, as the concatenations below show; the slash is trimmed here
            // so that Start's prefix check on settings.LorreTixAppUrl + "/token/" matches without
            // a double slash.
            settings.LorreTixAppUrl = api.BaseUrl.TrimEnd('/');
            settings.UpdateUrl = api.BaseUrl + "updates.json";
            // Clears any connection factory left by an earlier test before LoginService is built
            // on these settings.
            TestProfile.ResetLorreTixConnectionFactory();
            login = new LoginService(settings, credentials);
            // The browser address carries the token; the services log it before opening it.
            var logger = (Logger)((Hierarchy)LogManager.GetRepository(typeof(LorreTixService).Assembly)).GetLogger(typeof(LorreTixService).FullName);
            // Info is the lowest level needed so that the "Starting browser with url" message
            // reaches the appender.
            logger.Level = Level.Info;
            logger.AddAppender(logged);
            // log4net treats an unconfigured repository as disabled for every level, so without
            // this flag no event would reach the memory appender.
            logger.Repository.Configured = true;
        }

        /// <summary>
        /// Undoes the constructor in reverse: detaches the appender so later tests do not collect
        /// into it, stops the server, drops the cached factory and removes the profile.
        /// </summary>
        public void Dispose()
        {
            ((Logger)((Hierarchy)LogManager.GetRepository(typeof(LorreTixService).Assembly)).GetLogger(typeof(LorreTixService).FullName)).RemoveAppender(logged);
            api.Dispose();
            TestProfile.ResetLorreTixConnectionFactory();
            profile.Dispose();
        }

        /// <summary>
        /// Fails the test at once if sign-in is refused, so that every caller gets a service on a
        /// live session.
        /// </summary>
        private LorreTixService SignedIn(string user = Creator, string password = "Creator!1")
        {
            Assert.True(login.TryLogin(user, password).LoginSuccess);
            return new LorreTixService(login);
        }

        // Every AddresseeModel setter validates through a WPF rule that Mono cannot load, so a
        // recipient is given the way the wizard leaves it: its selection fields set.
        private static AddresseeModel Recipient(string first, string last, string mail, SignatureOption option)
        {
            // GetUninitializedObject skips the constructor and every setter, so the fields below
            // are the only state the model has.
            var model = (AddresseeModel)FormatterServices.GetUninitializedObject(typeof(AddresseeModel));
            foreach (var field in new (string Name, object Value)[] { ("_firstName", first), ("_surName", last), ("_selectedMailAddress", mail),
                ("_selectedPhoneNumber", ""), ("selectedPlaceholder", ""), ("_selectedSignatureOption", option), ("_selected", true) })
            {
                // GetField returns null for a name that no longer exists, and SetValue would then
                // throw a NullReferenceException; the names must match AddresseeModel's private
                // fields.
                typeof(AddresseeModel).GetField(field.Name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, field.Value);
            }
            return model;
        }

        /// <summary>
        /// Builds a workflow for the given document names, all sharing Pdf as content and DMS
        /// number 1001, with two recipients: Erika on qualified SignMe and Hans on advanced without
        /// login. The tag flag produces the "dokumentennummer: 1001" tag that
        /// WorkflowForOneDocumentCarriesItsRecipientsAndTag expects.
        /// </summary>
        private static WorkflowData Data(params string[] documents)
        {
            var data = new WorkflowData(Creator);
            foreach (var name in documents)
            {
                data.SelectedDocuments.Add(new DocumentInfoViewModel(new DocumentInfo { Id = "d-" + name, SelectedFilename = name, FileExtension = "pdf", FileContent = Pdf, DmsNumber = "1001" })
                    { ClientDescription = "Muster GmbH" });
            }
            data.Addressees.Add(Recipient("Erika", "Beispiel", "erika@beispiel.example", SignatureOption.QualifiedSignatureSignMe));
            data.Addressees.Add(Recipient("Hans", "Muster", "hans@muster.example", SignatureOption.AdvancedSignatureNoAuth));
            data.WorkflowSettings.AddWorkflowTagForDocId = true;
            return data;
        }

        // Here the browser step has no browser (Mono cannot open the address); what was sent has
        // landed by then, and the address with its token was logged.
        private string Start(Action start)
        {
            // Any other exception fails the assertion below and its text becomes the failure
            // message.
            var error = Record.Exception(start);
            Assert.True(error == null || error is Win32Exception, error?.ToString());
            // Takes the most recent browser message; 26 is the length of "Starting browser with
            // url ", so what remains is the address alone.
            var url = logged.GetEvents().Select(e => e.RenderedMessage).Last(m => m.StartsWith("Starting browser with url ")).Substring(26);
            Assert.StartsWith(settings.LorreTixAppUrl + "/token/", url);
            // Returns the last path segment, so an address ending in "/token/abc" yields "abc".
            return url.Substring(url.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Reads the server's own record of a workflow, which shows what the service actually sent.
        /// </summary>
        private JObject Workflow(object id) => JObject.Parse(new WebClient { Encoding = Encoding.UTF8 }.DownloadString(api.BaseUrl + "stub/workflows/" + id));

        /// <summary>
        /// Drives a workflow's state on the server side, for example "complete" with a comment as
        /// reason, as a recipient would.
        /// </summary>
        private void Stub(object id, string action, string reason) =>
            new WebClient().UploadString(api.BaseUrl + "stub/workflows/" + id + "/" + action, "{\"reason\":\"" + reason + "\"}");

        [Fact]
        public void SavedCredentialsSignIn()
        {
            credentials.SaveCredentials(new NetworkCredential(Creator, "Creator!1"));

            var result = login.TryLogin();

            Assert.True(result.LoginSuccess);
            Assert.True(login.IsLoginSuccessful);
            // The tenant 1001 and user id 501 come from the server's account for Creator, and the
            // sign-in is expected to copy them into CurrentContext.
            Assert.Equal(1001, login.TenantId);
            Assert.Equal(Creator, CurrentContext.Username);
            Assert.Equal(501, CurrentContext.UserIdInt);
        }

        [Fact]
        public void LogoutDeletesSavedCredentials()
        {
            login.SaveCredentials(Creator, "Creator!1");
            SignedIn();

            login.LogoutAndDeleteCredentials();

            Assert.False(login.IsLoginSuccessful);
            Assert.False(login.HasSavedCredentials);
            Assert.Null(credentials.GetCredentials());
            // Logout also clears the tenant in CurrentContext, the same check
            // RefusedSignInLeavesNoSession makes.
            Assert.Null(CurrentContext.TenantIdInt);
        }

        [Theory]
        [InlineData(Creator, "wrong", true, "Die angegebenen Anmeldedaten sind ungültig")]
        [InlineData("notos@kanzlei.example", "NoTos!1", false, "Den AGB wurde nicht zugestimmt")]
        [InlineData("noprivacy@kanzlei.example", "NoPrivacy!1", false, "Der Datenschutzerklärung wurde nicht zugestimmt")]
        [InlineData("norights@kanzlei.example", "NoRights!1", false, "Ihrem Benutzerkonto wurde die Rolle 'WorkflowCreator' nicht zugewiesen.")]
        public void RefusedSignInLeavesNoSession(string user, string password, bool invalidCredentials, string message)
        {
            // Only the wrong password counts as invalid credentials; missing terms, missing
            // privacy consent and a missing role are refused with invalidCredentials false and a
            // message that starts with the expected text.
            var result = login.TryLogin(user, password);

            Assert.False(result.LoginSuccess);
            Assert.Equal(invalidCredentials, result.InvalidCredentials);
            Assert.StartsWith(message, result.Message);
            Assert.False(login.IsLoginSuccessful);
            Assert.Null(CurrentContext.TenantIdInt);
        }

        [Fact]
        public void TechnicalUserNeedsItsOwnRight()
        {
            // With the technical-user scope, only an account holding that right can sign in, and
            // even the regular creator is refused.
            login.LoginScope = LoginScope.TechnicalUser;

            Assert.True(login.TryLogin("agent@kanzlei.example", "Agent!1").LoginSuccess);
            Assert.False(login.TryLogin(Creator, "Creator!1").LoginSuccess);
        }

        [Fact]
        public void ReAuthenticationSignsInAgainOnlyNearExpiry()
        {
            SignedIn();
            var factory = login.ConnectionFactoryV2;
            var token = factory.BearerToken;

            // A fresh token is not renewed, so the bearer token stays the same.
            Assert.True(login.TryReAuthenticate());
            Assert.Equal(token, factory.BearerToken);

            // An expiry 9 minutes away counts as near, so the next call signs in again and
            // replaces the token.
            factory.BearerTokenExpiry = DateTime.UtcNow.AddMinutes(9);
            Assert.True(login.TryReAuthenticate());
            Assert.NotEqual(token, factory.BearerToken);

            login.Logout();
            // After Logout there are no credentials left to sign in with, and ReAuthenticate
            // reports that instead of throwing.
            Assert.Equal("Es wurden keine Zugangsdaten gefunden", login.ReAuthenticate().Message);
        }

        [Fact]
        public void SignatureLandsAsSingleSignatureOfTheUser()
        {
            var data = Data("Vertrag");

            // A single signature goes out as kind "dss" with the signed-in user as its only
            // recipient, not the addressees in data.
            Start(() => SignedIn().StartSignature(data, data.SelectedDocuments[0].DocumentInfo));

            var workflow = Workflow(4711);
            Assert.Equal("dss", (string)workflow["kind"]);
            Assert.Equal(new[] { "Vertrag.pdf" }, workflow["documents"].Values<string>());
            Assert.Equal(Creator, (string)workflow["recipients"].Single()["email"]);
        }

        [Fact]
        public void WorkflowForOneDocumentCarriesItsRecipientsAndTag()
        {
            var data = Data("Vertrag", "Anlage");
            // The second document is marked as an attachment and placed in SelectedAttachments, so
            // it is sent under "attachments" and kept out of "documents".
            data.SelectedDocuments[1].DocumentInfo.IsAttachment = true;
            data.SelectedAttachments.Add(data.SelectedDocuments[1]);

            Start(() => SignedIn().StartWorkflow(data, settings));

            var workflow = Workflow(4711);
            Assert.Equal("workflow", (string)workflow["kind"]);
            Assert.Equal(new[] { "Vertrag.pdf" }, workflow["documents"].Values<string>());
            Assert.Equal(new[] { "Anlage.pdf" }, workflow["attachments"].Values<string>());
            Assert.Equal(new[] { "dokumentennummer: 1001" }, workflow["tags"].Values<string>());
            var recipients = workflow["recipients"].ToArray();
            Assert.Equal(new[] { "erika@beispiel.example", "hans@muster.example" }, recipients.Select(r => (string)r["email"]));
            // Each addressee gets its own group number in list order: Erika 0, Hans 1.
            Assert.Equal(new[] { 0, 1 }, recipients.Select(r => (int)r["group"]));
            Assert.Equal("SignMe", (string)recipients[0]["signatureSettings"]["infrastructure"]);
            Assert.Equal("Qualified", (string)recipients[0]["signatureSettings"]["signatureType"]);
            Assert.False((bool)recipients[1]["signatureSettings"]["loginRequired"]);
        }

        [Fact]
        public void GroupWorkflowMakesOneWorkflowPerDocument()
        {
            var data = Data("Vertrag", "Vollmacht");
            var service = SignedIn();

            // The document-folder service creates one workflow per document; the token taken from
            // the browser address is then used to look the group up.
            var token = Start(() => new LorreTixDocFolderService(login).StartWorkflow(data, settings));

            var group = service.GetGroupInformationForToken(token);
            Assert.Equal(new[] { "4711", "4712" }, group.Workflows.Select(w => w.WorkflowId));
            // Each workflow in the group carries the customer identifier of its own document, in
            // document order.
            Assert.Equal(data.SelectedDocuments.Select(d => d.DocumentInfo.LorreTixCustomerIdentifier), group.Workflows.Select(w => w.CustomerIdentifier));
            foreach (var (workflow, name) in new[] { (Workflow(4711), "Vertrag.pdf"), (Workflow(4712), "Vollmacht.pdf") })
            {
                Assert.Equal(group.GroupId, (string)workflow["documentFolderId"]);
                Assert.Equal(name, workflow["documents"].Single());
                Assert.Equal(2, workflow["recipients"].Count());
                Assert.Equal("SignMe", (string)workflow["recipients"][0]["signatureSettings"]["infrastructure"]);
            }
            // An unknown token gives null rather than an exception.
            Assert.Null(service.GetGroupInformationForToken("unknown"));
        }

        [Fact]
        public void FinishedWorkflowIsDownloadedWithAuditLogAndCommentsThenDismissed()
        {
            var service = SignedIn();
            Start(() => service.StartWorkflow(Data("Vertrag"), settings));
            Assert.Equal(WorkflowState.WaitingForInput, service.GetWorkflowInformation("4711"));

            // Completing on the server with a reason leaves that reason as Erika's comment, which
            // GetComments returns below.
            Stub(4711, "complete", "Gelesen und unterschrieben");

            Assert.Equal(WorkflowState.Finished, service.GetWorkflowInformation("4711"));
            Assert.Equal(Pdf, service.DownloadDocument("4711"));
            // The report is decoded as single-byte text so that the audit-log heading can be
            // searched for in the PDF bytes.
            Assert.Contains("Audit-Log Workflow 4711", Encoding.GetEncoding(28591).GetString(service.DownloadReport("4711")));
            var comment = service.GetComments("4711").First();
            Assert.Equal(("Gelesen und unterschrieben", "Erika", "erika@beispiel.example"), (comment.Comment, comment.FirstName, comment.Mailaddress));
            service.DeleteWorkflow("4711");
            Assert.Equal(WorkflowState.Dismissed, service.GetWorkflowInformation("4711"));
            // After deletion the workflow is dismissed and its document can no longer be
            // downloaded.
            Assert.Throws<LorreTixApiv2ErrorModelException>(() => service.DownloadDocument("4711"));
        }

        [Fact]
        public void RunningWorkflowIsRemindedAndCancelledOnlyWhileRunning()
        {
            var service = SignedIn();
            Start(() => service.StartWorkflow(Data("Vertrag"), settings));

            service.RemindWorkflow("4711");
            service.CancelWorkflow("4711");

            var workflow = Workflow(4711);
            Assert.Equal("Cancelled", (string)workflow["status"]);
            // The single RemindWorkflow call counts one reminder for each recipient.
            Assert.All(workflow["recipients"], r => Assert.Equal(1, (int)r["reminders"]));
            // Once cancelled, a further reminder is refused with an error model exception.
            Assert.Throws<LorreTixApiv2ErrorModelException>(() => service.RemindWorkflow("4711"));
        }

        [Fact]
        public void RefusedIntentCreatesNothing()
        {
            var data = Data("Vertrag");
            // With no recipients the server refuses the workflow, so the service throws before any
            // browser address is logged.
            data.Addressees.Clear();

            var error = Assert.Throws<LorreTixApiv2ErrorModelException>(() => SignedIn().StartWorkflow(data, settings));

            Assert.Contains("Es ist kein Empfänger angegeben.", error.Message);
            Assert.Empty(logged.GetEvents().Where(e => e.RenderedMessage.StartsWith("Starting browser")));
        }

        [Fact]
        public void SignatureLevelsFollowTheTenantAndAreCached()
        {
            var checker = new LorreTixSignatureChecker(SignedIn());

            Assert.True(checker.IsSignatureLevelAllowed("extern@example.org", false, SignatureOption.QualifiedSignatureSignMe));
            // Levels that need an account or a mobile number are refused for this recipient; the
            // one without login is checked as the same level with login.
            Assert.False(checker.IsSignatureLevelAllowed("extern@example.org", true, SignatureOption.AdvancedSignatureMobileTanNoAuth));
            Assert.True(checker.IsSignatureLevelAllowed("signer@steuer.example", true, SignatureOption.AdvancedSignatureMobileTanNoAuth));
            // Whitelisted levels are allowed without asking.
            Assert.True(checker.IsSignatureLevelAllowed("extern@example.org", false, SignatureOption.AdvancedSignature));

            // With the server stopped, the same query, given with an upper-case address, is still
            // answered true, so the earlier answer is expected to come from a cache that ignores
            // case.
            api.Dispose();
            Assert.True(checker.IsSignatureLevelAllowed("EXTERN@example.org", false, SignatureOption.QualifiedSignatureSignMe));
        }

        [Fact]
        public void MobileTanLevelIsCheckedLikeTheOneWithoutLogin()
        {
            var checker = new LorreTixSignatureChecker(SignedIn());

            // The mobile-TAN level is refused and allowed for the same addresses as its no-login
            // counterpart above.
            Assert.False(checker.IsSignatureLevelAllowed("extern@example.org", false, SignatureOption.AdvancedSignatureMobileTan));
            Assert.True(checker.IsSignatureLevelAllowed("signer@steuer.example", true, SignatureOption.AdvancedSignatureMobileTan));
        }

        [Fact]
        public void SignsInWithoutConfiguredTimeout()
        {
            // A null timeout must not stop sign-in or the later request for signature options.
            settings.TimeoutLorreTix = null;

            Assert.True(login.TryLogin(Creator, "Creator!1").LoginSuccess);
            Assert.NotEmpty(new LorreTixService(login).GetAvailableSignatureOptionIds("extern@example.org", false));
        }

        [Fact]
        public void OtherTenantOffersFewerLevels()
        {
            // This user belongs to the other tenant, where advanced without login is allowed but
            // qualified SignMe is not.
            var checker = new LorreTixSignatureChecker(SignedIn("signer@steuer.example", "Signer!1"));

            Assert.True(checker.IsSignatureLevelAllowed("extern@example.org", false, SignatureOption.AdvancedSignatureNoAuth));
            Assert.False(checker.IsSignatureLevelAllowed("extern@example.org", false, SignatureOption.QualifiedSignatureSignMe));
        }

        [Fact]
        public void RefusedLicenceLicensesNoFeature()
        {
            SignedIn();
            // The licence service shares the connection factory of the current session and uses
            // the login service to authenticate.
            var licenses = new LicenseService(LorreTixConnectionFactoryV2.GetInstance(settings), Constants.LICENSE_SIG_PUB_KEYS) { AuthenticationProvider = login };

            licenses.UpdateIfNecessary();

            // The server refuses this tenant's licence, so no feature is licensed, yet the session
            // stays signed in.
            Assert.False(licenses.Features.TorderelConnector.IsLicensed);
            Assert.False(licenses.Features.AgentService.IsLicensed);
            Assert.True(login.IsLoginSuccessful);
        }

        [Fact]
        public void UpdateFeedFailingVerificationIsRefused()
        {
            // Writes an empty product list with a 128-byte signature file that the update service
            // rejects, as the asserted error message shows.
            File.WriteAllText(Path.Combine(profile.Root, "updates.json"), "{\"Products\":[]}");
            File.WriteAllBytes(Path.Combine(profile.Root, "updates.json.sig"), new byte[128]);
            var updates = new UpdateService(new UpdateConnectionFactory(settings), settings);

            updates.Start();
            updates.TriggerUpdate();

            // The check runs in the background, so the test waits up to 20 seconds for
            // UpdateChecked before reading the outcome.
            Assert.True(SpinWait.SpinUntil(() => updates.UpdateChecked, 20000));
            Assert.Equal("Signature validation failed", updates.ErrorMessage);
            Assert.False(updates.IsUpdateAvailable);
        }
    }
}
