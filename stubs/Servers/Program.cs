// Stand-in servers: starts the stand-in APIs on the 127.0.0.1 ports given on the command line
// and runs until Enter is pressed or the process is ended.
//   Servers.exe [--dms PORT [--dms-seed FILE]] [--lorretix PORT [--update-feed FILE]] [--agent PORT]
using System;
using System.Collections.Generic;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            var apis = StartAll(options);
            if (apis.Count == 0)
            {
                Console.Error.WriteLine("usage: Servers.exe [--dms PORT [--dms-seed FILE]] [--lorretix PORT [--update-feed FILE]] [--agent PORT]");
                return 2;
            }
            foreach (var api in apis)
            {
                Console.WriteLine(api.GetType().Name + " listening on " + api.BaseUrl);
            }
            if (Console.IsInputRedirected)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            Console.ReadLine();
            apis.ForEach(api => api.Dispose());
            return 0;
        }

        public static List<StubApi> StartAll(IDictionary<string, string> options)
        {
            var apis = new List<StubApi>();
            // Each API registers itself here as it is added (see the API classes).
            if (options.TryGetValue("dms", out var dmsPort)) apis.Add(new DmsApi(int.Parse(dmsPort), options.TryGetValue("dms-seed", out var dmsSeed) ? dmsSeed : null).Start());
            if (options.TryGetValue("agent", out var agentPort)) apis.Add(new AgentServiceApi(int.Parse(agentPort)).Start());
            if (options.TryGetValue("lorretix", out var lorreTixPort)) apis.Add(new LorreTixApi(int.Parse(lorreTixPort), options.TryGetValue("update-feed", out var updateFeed) ? updateFeed : null).Start());
            return apis;
        }
    }
}
