/*
 * Exercises the v2 error handling against a stub server started on a free port. The constructor
 * logs in through the auth endpoint and stores the returned bearer token as a default header, so
 * every later request in a test is authenticated. xUnit builds a new instance for each test, so
 * each test gets its own stub, and Dispose stops it afterwards. The tests send requests that the
 * stub answers with errors and check what the error helper's TryParse returns and which exception
 * type, message, status code and error context Validate throws. One test uses a port with nothing
 * started on it to get a response without an error model.
 */
using System;
using System.Collections.Generic;
using System.Net;
using com.lorretix.apiv2.Models;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.TelbeLia.APIv2;
using DE.Zalritec.Torderel.TelbeLia.Api_v20.Models;
using DE.Zalritec.Torderel.TelbeLia.Exceptions;
using RestSharp;
using Servers;
using Xunit;

namespace Torderel.Tests
{
    public class LorreTixApiv2Tests : IDisposable
    {
        private readonly StubApi service = new LorreTixApi(TestProfile.FreePort()).Start();
        private readonly RestClient client;

        public LorreTixApiv2Tests()
        {
            client = new RestClient(service.BaseUrl + "api/v2");
            var login = client.Execute(new RestRequest("auth", Method.Post).AddJsonBody(new { username = "creator@kanzlei.example", password = "Creator!1" }));
            // Validating the login response first makes a failed login stop the setup with the
            // helper's exception before the token is read from the body.
            LorreTixApiv2ErrorHelper.Validate(login);
            client.AddDefaultHeader("Authorization", "Bearer " + login.Deserialize<LoginResponse>().BearerToken);
        }

        public void Dispose() => service.Dispose();

        [Fact]
        public void Validate_ThrowsTheErrorModelWithTranslatedTextAndViolations()
        {
            // The intent has an empty recipient group list and no documents. The expected message
            // is the general text followed by one "field-text" entry for each violation, all
            // joined by " | ".
            var intent = new WorkflowIntent(new WorkflowCreateIntent(recipientGroups: new List<RecipientGroup>()));
            var response = client.Execute(new RestRequest("intents/workflow", Method.Post).AddJsonBody(intent.ToJson()));

            var ex = Assert.Throws<LorreTixApiv2ErrorModelException>(() => LorreTixApiv2ErrorHelper.Validate(response));
            Assert.Equal("Ungültige Anforderung. | createIntent.workflowDocuments-Es ist kein Dokument angegeben. | createIntent.recipientGroups-Es ist kein Empfänger angegeben.", ex.Message);
            Assert.Equal(HttpStatusCode.BadRequest, ex.StatusCode);
            Assert.Equal(ErrorContext.LORRETIX_GENERIC_ERROR, ex.ErrorContext);
        }

        [Fact]
        public void UntranslatedCode_IsReadableBeforeValidateAndQuotedInTheMessage()
        {
            var response = client.Execute(new RestRequest("workflows/token/unknown"));

            // TryParse exposes the raw code even though there is no translation for it. Validate
            // then puts that code in front of the server's text, followed by an opening
            // parenthesis.
            Assert.Equal("ID00008", LorreTixApiv2ErrorHelper.TryParse(response).Context);
            var ex = Assert.Throws<LorreTixApiv2ErrorModelException>(() => LorreTixApiv2ErrorHelper.Validate(response));
            Assert.StartsWith("ID00008: Für dieses Token ist kein Workflow vorhanden. (", ex.Message);
        }

        [Fact]
        public void Validate_WithoutErrorModel_ThrowsApiv2Exception()
        {
            // Nothing is started on this newly picked port, so the response has no error body.
            // TryParse returns null, and Validate falls back to the base exception type with the
            // generic context.
            var unreachable = new RestClient("http://127.0.0.1:" + TestProfile.FreePort() + "/api/v2");
            var response = unreachable.Execute(new RestRequest("workflows/1/status"));

            Assert.Null(LorreTixApiv2ErrorHelper.TryParse(response));
            var ex = Assert.Throws<LorreTixApiv2Exception>(() => LorreTixApiv2ErrorHelper.Validate(response));
            Assert.Equal(ErrorContext.LORRETIX_GENERIC_ERROR, ex.ErrorContext);
        }

        [Fact]
        public void LoginErrors_PrivacyHasItsOwnText()
        {
            // The privacy consent error has its own description, distinct from the terms consent
            // error, but it maps to the same TOS error context.
            Assert.NotEqual(LoginErrorMapper.GetDescription(LoginError.AgreeTosRequired), LoginErrorMapper.GetDescription(LoginError.AgreePrivacyRequired));
            Assert.Equal(ErrorContext.LORRETIX_TOS, new LorreTixLoginException(LoginError.AgreePrivacyRequired).ErrorContext);
        }
    }
}
