// Stand-in servers: base of every stand-in API. Listens with HttpListener on one 127.0.0.1 port,
// dispatches each request to the first route whose method and path pattern match, and answers
// JSON. Holds no data of its own: each API keeps its state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// Serves registered routes over HttpListener: Start adds the prefix, starts listening, and
    /// runs a background thread that hands each incoming request to the thread pool. Serve tries
    /// routes in registration order, picks the first whose anchored, case-insensitive path regex
    /// and method both match, and runs its handler under the shared sync lock, so handlers run one
    /// at a time. No match gives a 404 JSON error, and a thrown exception gives a 500. The response
    /// is closed afterwards in every case. Call reads the request body once and caches it for later
    /// reads.
    /// </summary>
    public abstract class StubApi : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Route> routes = new List<Route>();
        protected readonly object sync = new object();

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        protected StubApi(int port)
        {
            Port = port;
        }

        /// <summary>Registers a handler; the pattern is a regex on the path (no query), named groups become segments.</summary>
        protected void On(string method, string pathPattern, Action<Call> handler)
        {
            routes.Add(new Route { Method = method, Path = new Regex("^" + pathPattern + "/?$", RegexOptions.IgnoreCase), Handler = handler });
        }

        public StubApi Start()
        {
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = GetType().Name }.Start();
            return this;
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var call = new Call(context);
            try
            {
                var path = context.Request.Url.AbsolutePath;
                foreach (var route in routes)
                {
                    var match = route.Path.Match(path);
                    if (match.Success && route.Method.Equals(context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                    {
                        call.Match = match;
                        lock (sync) { route.Handler(call); }
                        return;
                    }
                }
                call.Error(404, "no such endpoint: " + context.Request.HttpMethod + " " + path);
            }
            catch (Exception ex)
            {
                // the listener may have answered and closed the response already (e.g. 411 for a POST without length)
                try { call.Error(500, ex.Message); } catch (Exception) { }
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        private class Route
        {
            public string Method;
            public Regex Path;
            public Action<Call> Handler;
        }

        /// <summary>One request and its answer.</summary>
        public class Call
        {
            public HttpListenerContext Context { get; }
            public Match Match { get; internal set; }
            private byte[] body;

            public Call(HttpListenerContext context)
            {
                Context = context;
            }

            public HttpListenerRequest Request => Context.Request;
            public string Segment(string name) => Uri.UnescapeDataString(Match.Groups[name].Value);
            public string Query(string name) => Request.QueryString[name];
            public string Header(string name) => Request.Headers[name];

            public byte[] BodyBytes
            {
                get
                {
                    if (body == null)
                    {
                        using (var memory = new MemoryStream())
                        {
                            Request.InputStream.CopyTo(memory);
                            body = memory.ToArray();
                        }
                    }
                    return body;
                }
            }

            public string BodyText => Encoding.UTF8.GetString(BodyBytes);
            public JToken BodyJson => BodyBytes.Length == 0 ? null : JToken.Parse(BodyText);
            public T Body<T>() => JsonConvert.DeserializeObject<T>(BodyText);

            public void Json(object value, int status = 200)
            {
                Send(status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(value is string text ? JsonConvert.ToString(text) : JsonConvert.SerializeObject(value)));
            }

            public void RawJson(string json, int status = 200)
            {
                Send(status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
            }

            public void Empty(int status = 204)
            {
                Context.Response.StatusCode = status;
            }

            public void Bytes(byte[] content, string contentType = "application/octet-stream", int status = 200)
            {
                Send(status, contentType, content);
            }

            public void Error(int status, string message)
            {
                Json(new { error = message }, status);
            }

            private void Send(int status, string contentType, byte[] content)
            {
                Context.Response.StatusCode = status;
                Context.Response.ContentType = contentType;
                Context.Response.ContentLength64 = content.Length;
                Context.Response.OutputStream.Write(content, 0, content.Length);
            }
        }
    }
}
