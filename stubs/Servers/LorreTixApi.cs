// Stand-in for the LorreTix API v2, the e-signature service: its auth, user and workflow hosts
// (all three under /api/v2 here), answering the calls of LoginService, LorreTixService,
// LorreTixDocFolderService and LorreTixSignatureChecker and of AgentWorker. On the same
// listener it also stands in for the licence server (GET /license, which LicenseService calls:
// it always refuses) and for the update host (GET …/<name>.json and .json.sig, which
// UpdateDownloader calls: it serves the feed file given at start and its .sig if present).
// Users and tenants come from a small built-in seed (see SeedUsers/SeedTenants). An intent creates
// workflows holding the documents and recipients sent; a workflow's state changes only by request:
// cancel, reminder and dismiss from the clients, and the stand-in-only
// POST /stub/workflows/{id}/complete|reject|abort (optional body {"email": …, "reason": …}).
// Errors carry the service's error model {context, message, correlationToken, violations}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class LorreTixApi : StubApi
    {
        private const string Api = "/api/v2/";
        private const string Id = "(?<id>[^/]+)";
        private const string Running = "WaitingForInput";
        public const string RightCreateScenario = "CreateScenario";
        public const string RightTorderelConnector = "TorderelConnector";

        /// <summary>Signature levels (ids of GET signature-settings) a recipient can only use with an account, and those that need a mobile number.</summary>
        private static readonly int[] LoginLevels = { 2, 8 };
        private static readonly int[] MobileLevels = { 8, -8 };

        public class Tenant { public int Id; public string Name; public int[] SignatureLevels; }

        public class User
        {
            public int Id;
            public string Email, Password, FirstName, LastName;
            public bool Locked, HasAgreedTos = true, HasAgreedPrivacy = true;
            /// <summary>Tenant id → the user's rights there; the first tenant is the default one.</summary>
            public Dictionary<int, string[]> Rights;
        }

        private class Session { public User User; public DateTime Expiry; }
        private class Doc { public string Name; public byte[] Content; }

        private class Job
        {
            public int Id, Group, MinSignCount, Reminders;
            public string Email, FirstName, LastName, Reason;
            public JToken SignatureSettings, PresetPositions;
            public DateTime Created;
            public DateTime? Signed, Rejected;
        }

        private class Workflow
        {
            public int Id, TenantId;
            public int? FolderId;
            public string Kind, Status = Running, CreatedBy, CustomerIdentifier, Comment;
            public List<Doc> Documents, Attachments;
            public List<Job> Jobs = new List<Job>();
            public List<string> Tags = new List<string>();
            public List<string> Log = new List<string>();
        }

        private class Intent { public int TenantId; public int? FolderId; public DateTime Expiry; public List<Workflow> Workflows; }

        public List<Tenant> Tenants { get; } = SeedTenants();
        public List<User> Users { get; } = SeedUsers();
        public TimeSpan BearerLifetime { get; set; } = TimeSpan.FromMinutes(60);
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromDays(1);

        private readonly string updateFeedFile;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, Intent> intents = new Dictionary<string, Intent>();
        private readonly Dictionary<int, Workflow> workflows = new Dictionary<int, Workflow>();
        private int nextWorkflowId = 4711, nextFolderId = 801, nextJobId = 1;

        public static List<Tenant> SeedTenants() => new List<Tenant>
        {
            new Tenant { Id = 1001, Name = "Kanzlei Beispiel & Partner", SignatureLevels = new[] { 55, 1, 2, 61, 8, -8, 188, 29, 102 } },
            new Tenant { Id = 1002, Name = "Steuerbüro Muster", SignatureLevels = new[] { 55, 1, 2, 61 } },
        };

        public static List<User> SeedUsers() => new List<User>
        {
            new User { Id = 501, Email = "creator@kanzlei.example", Password = "Creator!1", FirstName = "Anna", LastName = "Berger", Rights = Rights(1001, RightCreateScenario) },
            new User { Id = 502, Email = "agent@kanzlei.example", Password = "Agent!1", FirstName = "Agent", LastName = "Dienst", Rights = Rights(1001, RightTorderelConnector) },
            new User { Id = 503, Email = "notos@kanzlei.example", Password = "NoTos!1", FirstName = "Nora", LastName = "Ohneagb", HasAgreedTos = false, Rights = Rights(1001, RightCreateScenario) },
            new User { Id = 504, Email = "noprivacy@kanzlei.example", Password = "NoPrivacy!1", FirstName = "Paul", LastName = "Ohnedsgvo", HasAgreedPrivacy = false, Rights = Rights(1001, RightCreateScenario) },
            new User { Id = 505, Email = "norights@kanzlei.example", Password = "NoRights!1", FirstName = "Rita", LastName = "Ohnerecht", Rights = Rights(1001) },
            new User { Id = 506, Email = "locked@kanzlei.example", Password = "Locked!1", FirstName = "Lars", LastName = "Gesperrt", Locked = true, Rights = Rights(1001, RightCreateScenario) },
            new User { Id = 507, Email = "signer@steuer.example", Password = "Signer!1", FirstName = "Jonas", LastName = "Weber", Rights = Rights(1002, RightCreateScenario) },
        };

        private static Dictionary<int, string[]> Rights(int tenantId, params string[] rights) => new Dictionary<int, string[]> { { tenantId, rights } };

        public LorreTixApi(int port, string updateFeedFile = null) : base(port)
        {
            this.updateFeedFile = updateFeedFile;

            // auth and user hosts
            On("POST", Api + "auth", Login);
            On("GET", Api + "auth", call =>
            {
                if (!Authorize(call, out var user, out _)) return;
                call.Json(new { tenants = user.Rights.Select(r => new { id = r.Key, rights = r.Value, account = new { id = user.Id } }) });
            });
            On("GET", Api + "user", call =>
            {
                if (!Authorize(call, out var user, out _)) return;
                call.Json(new { id = user.Id, email = user.Email, profile = new { firstName = user.FirstName, lastName = user.LastName, hasAgreedTos = user.HasAgreedTos, hasAgreedPrivacy = user.HasAgreedPrivacy } });
            });

            // workflow host
            On("GET", Api + "signature-settings", SignatureSettings);
            On("POST", Api + "intents/workflow", call => CreateIntent(call, "workflow", (body, user, violations) =>
                new List<Workflow> { ParseWorkflow(body["createIntent"], "createIntent.", violations) }));
            On("POST", Api + "intents/document-folder", call => CreateIntent(call, "document-folder", (body, user, violations) =>
            {
                var specs = body["intents"] as JArray ?? new JArray();
                if (specs.Count == 0) violations.Add(new[] { "intents", "Es ist kein Workflow angegeben." });
                return specs.Select((spec, i) => ParseWorkflow(spec, "intents[" + i + "].", violations)).ToList();
            }));
            On("POST", Api + "intents/dss", call => CreateIntent(call, "dss", (body, user, violations) =>
            {
                // a single signature by the user who sends the intent
                var workflow = new Workflow { Documents = Docs(new JArray(body), "document", true, violations), Attachments = new List<Doc>() };
                workflow.Jobs.Add(new Job { MinSignCount = 1, Email = user.Email, FirstName = user.FirstName, LastName = user.LastName, PresetPositions = body["visualSignature"]?["positions"] });
                return new List<Workflow> { workflow };
            }));
            On("GET", Api + "workflows/token/(?<token>[^/]+)", TokenInformation);
            On("GET", Api + "workflows/" + Id + "/status", call => WithWorkflow(call, true, wf => call.Json(new { status = wf.Status })));
            On("GET", Api + "workflows/" + Id + "/documents/current", call => WithWorkflow(call, false, wf =>
                call.Json(new { documentName = wf.Documents[0].Name, contentBase64 = Convert.ToBase64String(wf.Documents[0].Content) })));
            On("GET", Api + "workflows/" + Id + "/logs/audit", call => WithWorkflow(call, false, wf =>
                call.Json(new { documentName = "Audit-Log " + wf.Id + ".pdf", documentContentBase64 = Convert.ToBase64String(AuditLog(wf)) })));
            On("GET", Api + "workflows/" + Id + "/jobs", call => WithWorkflow(call, false, wf => call.Json(new
            {
                items = wf.Jobs.Select(j => new
                {
                    id = j.Id, dateCreated = j.Created, dateSigned = j.Signed, dateRejected = j.Rejected, reason = j.Reason,
                    owner = new { email = j.Email, user = new { profile = new { firstName = j.FirstName, lastName = j.LastName } } }
                })
            })));
            On("POST", Api + "workflows/" + Id + "/reminder", call => WithWorkflow(call, false, wf =>
            {
                if (!IsRunning(call, wf)) return;
                var open = Open(wf, null);
                open.ForEach(j => j.Reminders++);
                Note(wf, "Erinnerung an " + string.Join(", ", open.Select(j => j.Email)));
                call.Empty(204);
            }));
            On("POST", Api + "workflows/" + Id + "/cancel", call => WithWorkflow(call, false, wf =>
            {
                if (!IsRunning(call, wf)) return;
                wf.Status = "Cancelled";
                Note(wf, "Workflow vom Ersteller abgebrochen");
                call.Empty(204);
            }));
            On("POST", Api + "workflows/" + Id + "/dismiss", call => WithWorkflow(call, false, wf =>
            {
                wf.Status = "Dismissed";
                Note(wf, "Workflow verworfen");
                call.Empty(204);
            }));

            // the web application the clients open for a token
            On("GET", "/token/(?<token>[^/]+)", call =>
            {
                intents.TryGetValue(call.Segment("token"), out var intent);
                var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>LorreTix (Stand-in)</title></head><body>");
                foreach (var wf in intent?.Workflows ?? new List<Workflow>())
                {
                    html.Append("<p>Workflow ").Append(wf.Id).Append(": ").Append(WebUtility.HtmlEncode(wf.Documents[0].Name)).Append(" – ").Append(wf.Status).Append("</p>");
                    foreach (var action in new[] { "complete", "reject", "abort" })
                        html.Append("<form method=\"post\" action=\"/stub/workflows/").Append(wf.Id).Append('/').Append(action).Append("\"><button>").Append(action).Append("</button></form>");
                }
                call.Bytes(Encoding.UTF8.GetBytes(html.Append(intent == null ? "Unbekanntes Token" : "").Append("</body></html>").ToString()), "text/html; charset=utf-8", intent == null ? 404 : 200);
            });

            // stand-in only: what the recipients and the service do
            On("GET", "/stub/workflows/" + Id, call => WithAnyWorkflow(call, wf => call.Json(new
            {
                id = wf.Id, tenantId = wf.TenantId, documentFolderId = wf.FolderId, kind = wf.Kind, status = wf.Status, createdBy = wf.CreatedBy,
                customerIdentifier = wf.CustomerIdentifier, workflowComment = wf.Comment, tags = wf.Tags,
                documents = wf.Documents.Select(d => d.Name), attachments = wf.Attachments.Select(d => d.Name),
                recipients = wf.Jobs.Select(j => new
                {
                    email = j.Email, firstName = j.FirstName, lastName = j.LastName, group = j.Group, minSignCount = j.MinSignCount,
                    signatureSettings = j.SignatureSettings, presetPositions = j.PresetPositions,
                    dateSigned = j.Signed, dateRejected = j.Rejected, reason = j.Reason, reminders = j.Reminders
                }),
                log = wf.Log
            })));
            On("POST", "/stub/workflows/" + Id + "/complete", call => Settle(call, (wf, open, reason) =>
            {
                foreach (var job in open)
                {
                    job.Signed = DateTime.UtcNow;
                    job.Reason = reason;
                    Note(wf, job.Email + " hat unterzeichnet");
                }
                if (wf.Jobs.GroupBy(j => j.Group).All(g => g.Count(j => j.Signed != null) >= g.First().MinSignCount))
                {
                    wf.Status = "Finished";
                    Note(wf, "Workflow abgeschlossen");
                }
            }));
            On("POST", "/stub/workflows/" + Id + "/reject", call => Settle(call, (wf, open, reason) =>
            {
                open[0].Rejected = DateTime.UtcNow;
                open[0].Reason = reason;
                wf.Status = "Rejected";
                Note(wf, open[0].Email + " hat abgelehnt" + (reason == null ? "" : ": " + reason));
            }));
            On("POST", "/stub/workflows/" + Id + "/abort", call => Settle(call, (wf, open, reason) =>
            {
                wf.Status = "Failed";
                Note(wf, "Workflow vom Dienst abgebrochen" + (reason == null ? "" : ": " + reason));
            }));

            // licence server: never grants a licence
            On("GET", "/license(/.*)?", call => Fail(call, 403, "AUTHR00001", "Zugriff verweigert."));

            // update host
            On("GET", ".*\\.json\\.sig", call => ServeFile(call, updateFeedFile == null ? null : updateFeedFile + ".sig", "application/octet-stream"));
            On("GET", ".*\\.json", call => ServeFile(call, updateFeedFile, "application/json"));
        }

        private void Login(Call call)
        {
            var body = BodyObject(call);
            string username = (string)body?["username"], password = (string)body?["password"];
            var violations = new List<string[]>();
            if (string.IsNullOrEmpty(username)) violations.Add(new[] { "username", "Der Benutzername fehlt." });
            if (string.IsNullOrEmpty(password)) violations.Add(new[] { "password", "Das Passwort fehlt." });
            if (violations.Count > 0) { Fail(call, 400, "GEN00013", "Ungültige Anforderung.", violations); return; }

            var user = Users.FirstOrDefault(u => string.Equals(u.Email, username, StringComparison.OrdinalIgnoreCase));
            if (user == null || user.Password != password) { Fail(call, 401, "AUTHN00014", "Die angegebenen Anmeldedaten sind ungültig"); return; }
            if (user.Locked) { Fail(call, 403, "ACC00012", "Der Benutzerkonto ist gesperrt."); return; }

            var session = new Session { User = user, Expiry = DateTime.UtcNow + BearerLifetime };
            var bearer = NewToken();
            sessions[bearer] = session;
            call.Json(new { bearerToken = bearer, bearerExpiry = session.Expiry, refreshToken = NewToken(), refreshExpiry = session.Expiry.AddHours(8) });
        }

        /// <summary>Checks the bearer token and the tenant header (absent: the user's first tenant).</summary>
        private bool Authorize(Call call, out User user, out int tenantId)
        {
            user = null;
            tenantId = 0;
            var header = call.Header("Authorization") ?? "";
            var bearer = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
            if (bearer == null || !sessions.TryGetValue(bearer, out var session)) { Fail(call, 401, "AUTHN00007", "Ungültiges Bearer Token"); return false; }
            if (session.Expiry < DateTime.UtcNow) { Fail(call, 401, "AUTHN00008", "Das Token ist abgelaufen."); return false; }
            user = session.User;
            var tenant = call.Header("tenant");
            if (string.IsNullOrEmpty(tenant))
            {
                tenantId = user.Rights.Keys.First();
            }
            else if (!int.TryParse(tenant, out tenantId) || !user.Rights.ContainsKey(tenantId))
            {
                Fail(call, 403, "AUTHN00003", "Sie haben nicht die Berechtigung, für diesen Mandanten eine Anfrage zu stellen.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The tenant's signature levels a recipient with this address can use: levels that need an
        /// account only for addresses of known users, mobile levels only when a mobile number is present.
        /// </summary>
        private void SignatureSettings(Call call)
        {
            if (!Authorize(call, out _, out var tenantId)) return;
            var email = call.Query("email");
            if (string.IsNullOrEmpty(email)) { Fail(call, 400, "GEN00013", "Ungültige Anforderung.", new List<string[]> { new[] { "email", "Die E-Mail-Adresse fehlt." } }); return; }
            bool.TryParse(call.Query("includeMobile"), out var includeMobile);
            var known = Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
            var levels = Tenants.First(t => t.Id == tenantId).SignatureLevels
                .Where(id => (known || !LoginLevels.Contains(id)) && (includeMobile || !MobileLevels.Contains(id)));
            call.Json(levels.Select(id => new { id }));
        }

        private void CreateIntent(Call call, string kind, Func<JObject, User, List<string[]>, List<Workflow>> parse)
        {
            if (!Authorize(call, out var user, out var tenantId)) return;
            if (!user.Rights[tenantId].Contains(RightCreateScenario)) { Fail(call, 403, "WFE00014", "Sie haben keine ausreichenden Berechtigungen."); return; }
            var body = BodyObject(call);
            var violations = new List<string[]>();
            var created = body == null ? null : parse(body, user, violations);
            if (body == null) violations.Add(new[] { "body", "Es wurde kein JSON-Objekt gesendet." });
            if (violations.Count > 0) { Fail(call, 400, "GEN00013", "Ungültige Anforderung.", violations); return; }

            var intent = new Intent { TenantId = tenantId, FolderId = kind == "document-folder" ? nextFolderId++ : (int?)null, Expiry = DateTime.UtcNow + TokenLifetime, Workflows = created };
            foreach (var wf in created)
            {
                wf.Id = nextWorkflowId++;
                wf.TenantId = tenantId;
                wf.FolderId = intent.FolderId;
                wf.Kind = kind;
                wf.CreatedBy = user.Email;
                wf.Jobs.ForEach(j => { j.Id = nextJobId++; j.Created = DateTime.UtcNow; });
                workflows[wf.Id] = wf;
                Note(wf, "Workflow erstellt von " + user.Email + " für " + string.Join(", ", wf.Jobs.Select(j => j.Email)));
            }
            var token = NewToken();
            intents[token] = intent;
            call.Json(new { token, tokenExpirationDate = intent.Expiry });
        }

        private static Workflow ParseWorkflow(JToken spec, string path, List<string[]> violations)
        {
            var workflow = new Workflow
            {
                Comment = (string)spec?["workflowComment"],
                CustomerIdentifier = (string)spec?["customerIdentifier"],
                Documents = Docs(spec?["workflowDocuments"], path + "workflowDocuments", true, violations),
                Attachments = Docs(spec?["attachments"], path + "attachments", false, violations),
            };
            if (workflow.Documents.Count == 0) violations.Add(new[] { path + "workflowDocuments", "Es ist kein Dokument angegeben." });
            var groups = spec?["recipientGroups"] as JArray ?? new JArray();
            if (groups.Count == 0) violations.Add(new[] { path + "recipientGroups", "Es ist kein Empfänger angegeben." });
            for (int g = 0; g < groups.Count; g++)
            {
                var recipients = groups[g]["recipients"] as JArray ?? new JArray();
                var minSignCount = (int?)groups[g]["minSignCount"] ?? 1;
                if (minSignCount < 1 || minSignCount > recipients.Count) violations.Add(new[] { path + "recipientGroups[" + g + "].minSignCount", "Muss zwischen 1 und der Zahl der Empfänger liegen." });
                for (int r = 0; r < recipients.Count; r++)
                {
                    var email = (string)recipients[r]["email"];
                    if (string.IsNullOrWhiteSpace(email)) violations.Add(new[] { path + "recipientGroups[" + g + "].recipients[" + r + "].email", "Die E-Mail-Adresse fehlt." });
                    workflow.Jobs.Add(new Job
                    {
                        Group = g, MinSignCount = minSignCount, Email = email,
                        FirstName = (string)recipients[r]["firstName"], LastName = (string)recipients[r]["lastName"],
                        SignatureSettings = recipients[r]["signatureSettings"], PresetPositions = recipients[r]["presetPositions"],
                    });
                }
            }
            foreach (var tag in spec?["tags"] as JArray ?? new JArray())
            {
                var name = (string)tag["name"];
                if (string.IsNullOrWhiteSpace(name) || name.Length > 190) violations.Add(new[] { path + "tags", "Ein Tag muss 1 bis 190 Zeichen lang sein." });
                workflow.Tags.Add(name);
            }
            return workflow;
        }

        /// <summary>Documents as {documentName, documentContentBase64}; main documents must be PDF.</summary>
        private static List<Doc> Docs(JToken list, string path, bool pdfOnly, List<string[]> violations)
        {
            var docs = new List<Doc>();
            var items = list as JArray ?? new JArray();
            for (int i = 0; i < items.Count; i++)
            {
                var doc = new Doc { Name = (string)items[i]["documentName"] };
                try { doc.Content = Convert.FromBase64String((string)items[i]["documentContentBase64"] ?? ""); }
                catch (FormatException) { }
                if (string.IsNullOrWhiteSpace(doc.Name)) violations.Add(new[] { path + "[" + i + "].documentName", "Der Name des Dokuments fehlt." });
                if (doc.Content == null || doc.Content.Length == 0) violations.Add(new[] { path + "[" + i + "].documentContentBase64", "Der Inhalt fehlt oder ist kein Base64." });
                else if (pdfOnly && !Encoding.ASCII.GetString(doc.Content, 0, Math.Min(1024, doc.Content.Length)).Contains("%PDF-")) violations.Add(new[] { path + "[" + i + "].documentContentBase64", "Das Dokument ist kein PDF." });
                docs.Add(doc);
            }
            return docs;
        }

        /// <summary>
        /// The workflows of a token: a document folder lists its workflows, a single workflow answers
        /// with its own id and no list. Unknown, expired or other tenants' tokens give ID00008.
        /// </summary>
        private void TokenInformation(Call call)
        {
            if (!Authorize(call, out _, out var tenantId)) return;
            if (!intents.TryGetValue(call.Segment("token"), out var intent) || intent.TenantId != tenantId || intent.Expiry < DateTime.UtcNow)
            {
                Fail(call, 404, "ID00008", "Für dieses Token ist kein Workflow vorhanden.");
                return;
            }
            if (intent.FolderId == null)
            {
                call.Json(new { id = intent.Workflows[0].Id, documentFolderId = (int?)null, workflowInfos = new object[0] });
                return;
            }
            call.Json(new
            {
                id = intent.FolderId, documentFolderId = intent.FolderId,
                workflowInfos = intent.Workflows.Select(wf => new { id = wf.Id.ToString(), status = wf.Status, customerIdentifier = wf.CustomerIdentifier })
            });
        }

        /// <summary>Runs the action on a workflow of the caller's tenant; dismissed ones only where asked.</summary>
        private void WithWorkflow(Call call, bool includeDismissed, Action<Workflow> action)
        {
            if (!Authorize(call, out _, out var tenantId)) return;
            if (!int.TryParse(call.Segment("id"), out var id) || !workflows.TryGetValue(id, out var wf) || wf.TenantId != tenantId || (wf.Status == "Dismissed" && !includeDismissed))
            {
                Fail(call, 404, "WFE00019", "Der Workflow wurde nicht gefunden.");
                return;
            }
            action(wf);
        }

        private void WithAnyWorkflow(Call call, Action<Workflow> action)
        {
            if (!int.TryParse(call.Segment("id"), out var id) || !workflows.TryGetValue(id, out var wf)) { Fail(call, 404, "WFE00019", "Der Workflow wurde nicht gefunden."); return; }
            action(wf);
        }

        private static bool IsRunning(Call call, Workflow wf)
        {
            if (wf.Status == Running) return true;
            Fail(call, 409, "WFE00010", "Der Status des Workflows ist ungültig.");
            return false;
        }

        /// <summary>Open jobs of a running workflow, optionally only the one of an address.</summary>
        private static List<Job> Open(Workflow wf, string email) =>
            wf.Jobs.Where(j => j.Signed == null && j.Rejected == null && (email == null || string.Equals(j.Email, email, StringComparison.OrdinalIgnoreCase))).ToList();

        /// <summary>Stand-in-only state change by the recipients or the service.</summary>
        private void Settle(Call call, Action<Workflow, List<Job>, string> change)
        {
            WithAnyWorkflow(call, wf =>
            {
                if (!IsRunning(call, wf)) return;
                var body = BodyObject(call);
                var open = Open(wf, (string)body?["email"]);
                if (open.Count == 0) { Fail(call, 404, "WFE00013", "Es existiert kein Signaturauftrag für das aktuelle Dokument."); return; }
                change(wf, open, (string)body?["reason"]);
                call.Json(new { id = wf.Id, status = wf.Status });
            });
        }

        private static void Note(Workflow wf, string text) => wf.Log.Add(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " UTC  " + text);

        /// <summary>The audit log: a PDF listing the document, its SHA-256, the recipients' state and the workflow's history.</summary>
        private byte[] AuditLog(Workflow wf)
        {
            string hash;
            using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(wf.Documents[0].Content)).Replace("-", "");
            var lines = new List<string>
            {
                "Audit-Log Workflow " + wf.Id, "",
                "Mandant: " + Tenants.First(t => t.Id == wf.TenantId).Name,
                "Dokument: " + wf.Documents[0].Name, "SHA-256: " + hash,
                "Status: " + wf.Status, "", "Empfänger:",
            };
            lines.AddRange(wf.Jobs.Select(j => "  " + j.FirstName + " " + j.LastName + " <" + j.Email + ">: "
                + (j.Signed != null ? "unterzeichnet " + j.Signed.Value.ToString("yyyy-MM-dd HH:mm:ss") + " UTC"
                    : j.Rejected != null ? "abgelehnt " + j.Rejected.Value.ToString("yyyy-MM-dd HH:mm:ss") + " UTC" : "offen")
                + (j.Reason == null ? "" : " (" + j.Reason + ")")));
            lines.Add("");
            lines.Add("Verlauf:");
            lines.AddRange(wf.Log.Select(l => "  " + l));
            return TextPdf(lines);
        }

        /// <summary>A plain PDF (Helvetica 10 pt, 52 lines a page) holding the given lines.</summary>
        private static byte[] TextPdf(IList<string> lines)
        {
            var latin1 = Encoding.GetEncoding(28591);
            var objects = new List<string> { "<</Type/Catalog/Pages 2 0 R>>", null, "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>" };
            var kids = new List<string>();
            for (int first = 0; first == 0 || first < lines.Count; first += 52)
            {
                var text = new StringBuilder("BT /F1 10 Tf 14 TL 50 790 Td");
                foreach (var line in lines.Skip(first).Take(52))
                    text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
                text.Append(" ET");
                objects.Add("<</Length " + latin1.GetByteCount(text.ToString()) + ">>\nstream\n" + text + "\nendstream");
                objects.Add("<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 3 0 R>>>>/Contents " + objects.Count + " 0 R>>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<</Type/Pages/Kids[" + string.Join(" ", kids) + "]/Count " + kids.Count + ">>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(offset => pdf.Append(offset.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<</Size ").Append(objects.Count + 1).Append("/Root 1 0 R>>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return latin1.GetBytes(pdf.ToString());
        }

        private static void ServeFile(Call call, string path, string contentType)
        {
            if (path == null || !File.Exists(path)) { Fail(call, 404, "GEN00008", "Eine Ressource wurde nicht gefunden."); return; }
            call.Bytes(File.ReadAllBytes(path), contentType);
        }

        private static JObject BodyObject(Call call)
        {
            try { return call.BodyJson as JObject; }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }

        private static string NewToken() => Guid.NewGuid().ToString("N");

        private static void Fail(Call call, int status, string context, string message, List<string[]> violations = null)
        {
            call.Json(new
            {
                context, message, correlationToken = Guid.NewGuid().ToString(),
                violations = (violations ?? new List<string[]>()).Select(v => new { property = v[0], message = v[1] })
            }, status);
        }
    }
}
