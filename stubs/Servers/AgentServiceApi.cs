// Stand-in for the agent service (the central REST service that TorderelAgent.Remote.Client
// talks to under /api), answering only the endpoints the client calls. It holds the document
// groups it is sent in memory, per LorreTix account, and gives them ids as a store would. Bodies
// arrive camelCase (the client's request serializer) and are answered with PascalCase names (the
// client's response deserializer). It does no processing of its own: "fetch" counts as a pass
// over nothing and raises the data version; events come only from the stand-in-only
// `POST /stub/events?lorreTixAccount=`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class AgentServiceApi : StubApi
    {
        public const string Product = "FP SIGN TORDEREL Connector Agent Service";
        public const string ProtocolVersion = "1";

        private readonly List<JObject> groups = new List<JObject>();
        private readonly Dictionary<string, List<JToken>> events = new Dictionary<string, List<JToken>>(StringComparer.OrdinalIgnoreCase);
        private int nextGroupId = 1, nextDocumentId = 1, dataVersion;

        public AgentServiceApi(int port) : base(port)
        {
            On("GET", "/api/info/product", call => call.Json(Product));
            On("GET", "/api/info/version", call => call.Json(ProtocolVersion));
            On("GET", "/api/document/dataVersion", call => call.Json(dataVersion));
            On("POST", "/api/document-group", call =>
            {
                var group = (JObject)Pascal(Parse(call.BodyText));
                var info = group["DocumentGroup"] as JObject;
                if (info == null || string.IsNullOrEmpty(call.Query("lorreTixAccount"))) { call.Error(400, "document group and lorreTixAccount required"); return; }
                info["Id"] = nextGroupId++;
                info["LorreTixAccount"] = call.Query("lorreTixAccount");
                foreach (var document in (group["Documents"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    document["Id"] = nextDocumentId++;
                    document["GroupId"] = info["Id"];
                }
                groups.Add(group);
                dataVersion++;
                call.Empty(201);
            });
            On("GET", "/api/document-group", call => call.RawJson(new JArray(OfAccount(call.Query("lorreTixAccount")).Select(g => g.DeepClone())).ToString()));
            On("DELETE", "/api/document-group/(?<id>[0-9]+)", call => Remove(call, groups.FirstOrDefault(g => (int?)g["DocumentGroup"]["Id"] == int.Parse(call.Segment("id")))));
            // as in the agent's own store, deleting a document removes the group holding it
            On("DELETE", "/api/document/(?<id>[0-9]+)", call => Remove(call, groups.FirstOrDefault(g => (g["Documents"] as JArray ?? new JArray()).Any(d => (int?)d["Id"] == int.Parse(call.Segment("id"))))));
            On("GET", "/api/events", call =>
            {
                var account = call.Query("lorreTixAccount") ?? "";
                call.RawJson(new JArray(events.TryGetValue(account, out var queued) ? queued : new List<JToken>()).ToString());
                events.Remove(account);
            });
            On("PUT", "/api/fetch", call =>
            {
                dataVersion++;
                call.Empty(204);
            });
            On("POST", "/stub/events", call =>
            {
                var account = call.Query("lorreTixAccount") ?? "";
                if (!events.ContainsKey(account)) events[account] = new List<JToken>();
                events[account].Add(Pascal(Parse(call.BodyText)));
                call.Empty(204);
            });
        }

        private IEnumerable<JObject> OfAccount(string account)
        {
            return groups.Where(g => string.Equals((string)g["DocumentGroup"]["LorreTixAccount"], account, StringComparison.OrdinalIgnoreCase));
        }

        private void Remove(Call call, JObject group)
        {
            if (group == null) { call.Error(404, "no such entry"); return; }
            groups.Remove(group);
            dataVersion++;
            call.Empty(204);
        }

        /// <summary>Keeps dates as the text the client sent.</summary>
        private static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        private static JToken Pascal(JToken token)
        {
            if (token is JObject obj)
            {
                return new JObject(obj.Properties().Select(p => new JProperty(p.Name.Length == 0 ? p.Name : char.ToUpperInvariant(p.Name[0]) + p.Name.Substring(1), Pascal(p.Value))));
            }
            if (token is JArray array)
            {
                return new JArray(array.Select(Pascal));
            }
            return token;
        }
    }
}
