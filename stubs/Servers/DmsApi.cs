// Stand-in for the Torderel DMS API (master data, DMS v2, law and order management under
// /torderel/api/...), answering only the endpoints that TorderelLib and
// TorderelConnectorService call. Its state comes from a seed file (dms-seed.json) and from
// what clients send (uploads, structure items, states, notes, dispatcher information); every
// answer is computed from that state. Errors carry a Request-Id header and an Error body
// {error_description, additional_messages}. A request with a Basic Authorization header that
// names no seed account gets 401; requests without one stand for the signed-in Windows user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class DmsApi : StubApi
    {
        private const string Root = "/torderel/api/";
        private const string Id = "(?<id>[^/]+)";

        /// <summary>Symbolic filter values the API accepts for the numeric status fields.</summary>
        private static readonly Dictionary<string, string> StatusNames = new Dictionary<string, string> { { "active", "2" }, { "inactive", "1" } };

        private readonly JObject data;
        private int nextId = 1;

        public static string DefaultSeed => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dms-seed.json");

        public DmsApi(int port, string seedFile = null) : base(port)
        {
            data = JObject.Parse(File.ReadAllText(seedFile ?? DefaultSeed));

            // master data
            Get("master-data/v1/version", call => call.RawJson(data["version"].ToString()));
            Get("master-data/v1/clients", call => List(call, "clients"));
            Get("master-data/v1/clients/" + Id, call => One(call, "clients", call.Segment("id")));
            Get("master-data/v1/clients/" + Id + "/responsibilities", call =>
            {
                if (Find("clients", call.Segment("id")) == null) { NotFound(call, "client"); return; }
                call.RawJson(new JArray(Items("responsibilities").Where(r => Text(r["client_id"]) == call.Segment("id"))).ToString());
            });
            Get("master-data/v1/responsibilities", call => List(call, "responsibilities"));
            Get("master-data/v1/employees", call => List(call, "employees"));
            Get("master-data/v1/employees/" + Id, call => One(call, "employees", call.Segment("id")));
            Get("master-data/v1/addressees/" + Id, call =>
            {
                var addressee = (JObject)Find("addressees", call.Segment("id"))?.DeepClone();
                if (addressee == null) { NotFound(call, "addressee"); return; }
                // communications are associated data: only sent when expanded
                var expand = call.Query("expand") ?? "";
                if (expand != "*" && !expand.Split(',').Contains("communications")) addressee.Remove("communications");
                call.RawJson(addressee.ToString());
            });
            Get("master-data/v1/relationship-types", call => List(call, "relationship_types"));
            Get("master-data/v1/relationships", call => List(call, "relationships"));

            // DMS
            Get("dms/v2/info", call => call.RawJson(data["dms_info"].ToString()));
            Get("dms/v2/domains", call => call.RawJson(data["domains"].ToString()));
            Get("dms/v2/documentstates", call => call.RawJson(data["document_states"].ToString()));
            Get("dms/v2/documents/" + Id, call => WithDocument(call, document =>
            {
                var answer = (JObject)document.DeepClone();
                answer.Remove("structure_items");
                call.RawJson(answer.ToString());
            }));
            Route("PUT", "dms/v2/documents/" + Id, call => WithDocument(call, document =>
            {
                var body = (JObject)call.BodyJson;
                if (body?["documentStateId"] != null)
                {
                    var state = Items("document_states").FirstOrDefault(s => Text(s["id"]) == Text(body["documentStateId"]));
                    if (state == null) { Fail(call, 400, "Unbekannter Dokumentstatus " + body["documentStateId"]); return; }
                    document["document_state"] = state.DeepClone();
                }
                if (body?["note"] is JObject note) document["note"] = new JObject { ["text"] = note["text"], ["popup"] = note["popup"] };
                call.Empty(204);
            }));
            Post("dms/v2/documents/" + Id + "/dispatcher-information", call => WithDocument(call, document =>
            {
                var body = call.BodyJson;
                if (string.IsNullOrEmpty(Text(body?["message"]))) { Fail(call, 400, "message fehlt"); return; }
                if (!(document["dispatcher_information"] is JArray entries)) document["dispatcher_information"] = entries = new JArray();
                entries.Add(new JObject { ["receiving_system"] = body["receivingSystem"], ["message"] = body["message"] });
                call.Empty(204);
            }));
            Get("dms/v2/documents/" + Id + "/structure-items", call => WithDocument(call, document => call.RawJson(document["structure_items"].ToString())));
            Get("dms/v2/documents/" + Id + "/structure-items/(?<sid>[^/]+)", call => WithStructureItem(call, item => call.RawJson(item.ToString())));
            Route("PUT", "dms/v2/documents/" + Id + "/structure-items/(?<sid>[^/]+)", call => WithStructureItem(call, item =>
            {
                if (!ApplyStructureItem(call, item)) return;
                call.Empty(204);
            }));
            Post("dms/v2/documents/" + Id + "/structure-items", call => WithDocument(call, document =>
            {
                var item = new JObject { ["id"] = "s-new-" + nextId++, ["type"] = 1, ["document_link"] = null };
                if (!ApplyStructureItem(call, item)) return;
                ((JArray)document["structure_items"]).Add(item);
                call.RawJson(item.ToString(), 201);
            }));
            Get("dms/v2/document-files/" + Id, call =>
            {
                var file = Find("document_files", call.Segment("id"));
                if (file == null) { NotFound(call, "document file"); return; }
                call.Bytes(Convert.FromBase64String(Text(file["content_base64"])));
            });
            Post("dms/v2/document-files", call =>
            {
                if (call.BodyBytes.Length == 0) { Fail(call, 400, "Dateiinhalt fehlt"); return; }
                var id = "f-new-" + nextId++;
                Items("document_files").Add(new JObject { ["id"] = id, ["content_base64"] = Convert.ToBase64String(call.BodyBytes) });
                call.RawJson(new JObject { ["id"] = id }.ToString(), 201);
            });

            // law
            Get("law/v1/health", call =>
            {
                if ((bool?)data["law_api_available"] != true) { NotFound(call, "law API"); return; }
                call.RawJson("{\"status\":\"ok\"}");
            });
            Get("law/v1/files/" + Id, call =>
            {
                var file = (JObject)Find("law_files", call.Segment("id"))?.DeepClone();
                if (file == null) { NotFound(call, "law file"); return; }
                file.Remove("parties");
                call.RawJson(file.ToString());
            });
            Get("law/v1/files/" + Id + "/parties", call =>
            {
                var file = Find("law_files", call.Segment("id"));
                if (file == null) { NotFound(call, "law file"); return; }
                call.RawJson((file["parties"] ?? new JArray()).ToString());
            });

            // order management
            Get("order-management/v1/orders", call => List(call, "orders"));
        }

        private void Get(string path, Action<Call> handler) => Route("GET", path, handler);

        private void Post(string path, Action<Call> handler) => Route("POST", path, handler);

        /// <summary>Every answer gets a Request-Id; a Basic sign-in must name a seed account.</summary>
        private void Route(string method, string path, Action<Call> handler)
        {
            On(method, Root + path, call =>
            {
                call.Context.Response.AddHeader("Request-Id", Guid.NewGuid().ToString());
                var authorization = call.Header("Authorization");
                if (authorization != null && !Accepted(authorization))
                {
                    call.Context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Torderel\"");
                    Fail(call, 401, "Anmeldung fehlgeschlagen");
                    return;
                }
                handler(call);
            });
        }

        private bool Accepted(string authorization)
        {
            if (!authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            string credentials;
            try { credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim())); }
            catch (FormatException) { return false; }
            return Items("accounts").Any(a => Text(a["user"]) + ":" + Text(a["password"]) == credentials);
        }

        private JArray Items(string name) => (JArray)(data[name] ?? (data[name] = new JArray()));

        private JToken Find(string name, string id) => Items(name).FirstOrDefault(item => Text(item["id"]) == id);

        private static string Text(JToken token) =>
            token == null || token.Type == JTokenType.Null ? null
            : token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false")
            : Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);

        private void One(Call call, string name, string id)
        {
            var item = Find(name, id);
            if (item == null) { NotFound(call, name.TrimEnd('s')); return; }
            call.RawJson(item.ToString());
        }

        /// <summary>
        /// The collection, narrowed by the filter query: clauses "field eq value" joined by "and".
        /// </summary>
        private void List(Call call, string name)
        {
            IEnumerable<JToken> items = Items(name).ToList();
            var filter = call.Query("filter");
            if (!string.IsNullOrWhiteSpace(filter))
            {
                foreach (var clause in filter.Split(new[] { " and " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = clause.Trim().Split(new[] { ' ' }, 3);
                    if (parts.Length != 3 || parts[1] != "eq")
                    {
                        Fail(call, 400, "Ungültiger Filter: " + clause.Trim());
                        return;
                    }
                    var field = parts[0];
                    var value = parts[2].Trim('\'', '"');
                    if (field == "status" && StatusNames.TryGetValue(value, out var code)) value = code;
                    items = items.Where(item => string.Equals(Text(item[field]), value, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }
            call.RawJson(new JArray(items).ToString());
        }

        private void WithDocument(Call call, Action<JObject> action)
        {
            var document = (JObject)Find("documents", call.Segment("id"));
            if (document == null) { NotFound(call, "document"); return; }
            if (!(document["structure_items"] is JArray)) document["structure_items"] = new JArray();
            action(document);
        }

        private void WithStructureItem(Call call, Action<JObject> action)
        {
            WithDocument(call, document =>
            {
                var item = (JObject)document["structure_items"].FirstOrDefault(i => Text(i["id"]) == call.Segment("sid"));
                if (item == null) { NotFound(call, "structure item"); return; }
                action(item);
            });
        }

        /// <summary>Links an uploaded file ({fileId, referenceValue}) to a structure item.</summary>
        private bool ApplyStructureItem(Call call, JObject item)
        {
            var body = call.BodyJson;
            var fileId = Text(body?["fileId"]);
            if (fileId == null || Find("document_files", fileId) == null)
            {
                Fail(call, 400, "Unbekannte Datei " + fileId);
                return false;
            }
            item["document_file_id"] = fileId;
            if (Text(body["referenceValue"]) != null) item["name"] = body["referenceValue"];
            if (body["documentDate"] != null) item["document_date"] = body["documentDate"];
            return true;
        }

        private static void NotFound(Call call, string what) => Fail(call, 404, what + " nicht gefunden");

        private static void Fail(Call call, int status, string description)
        {
            var error = new JObject
            {
                ["error_description"] = description,
                ["additional_messages"] = new JArray(new JObject { ["id"] = "DMS" + status, ["description"] = description, ["severity"] = "error" })
            };
            call.RawJson(error.ToString(), status);
        }
    }
}
