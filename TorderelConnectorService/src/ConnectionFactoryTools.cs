/*
 * Prepares RestSharp clients for outgoing calls. AddProxy fills an optional web proxy, with
 * optional credentials, into the client options before the client is built. SetDefaults then sets
 * the user agent and German language and culture headers on the finished client.
 */
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using log4net;
using RestSharp;
using System.Net;

namespace TorderelConnectorService
{
    public static class ConnectionFactoryTools
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ConnectionFactoryTools));

        public static void AddProxy(RestClientOptions clientOptions, SettingsModel settings)
        {
            if (!string.IsNullOrEmpty(settings.ProxyHost))
            {
                log.Debug($"Using proxy {settings.ProxyHost}:{settings.ProxyPort}");
                // A proxy host without a port makes ProxyPort.Value throw
                // InvalidOperationException, so settings must supply both values together.
                var proxy = new WebProxy(settings.ProxyHost, settings.ProxyPort.Value);
                if (!string.IsNullOrEmpty(settings.ProxyUsername))
                {
                    log.Debug("using authenticator for proxy");
                    proxy.Credentials = new NetworkCredential(settings.ProxyUsername, settings.ProxyPassword);
                }
                clientOptions.Proxy = proxy;
            }
        }

        public static void SetDefaults(RestClient client)
        {
            // ReplaceParameter swaps out the User-Agent that RestSharp already sets, instead of
            // adding a second header.
            client.DefaultParameters.ReplaceParameter(new HeaderParameter(KnownHeaders.UserAgent, Constants.USER_AGENT));
            client.AddDefaultHeader("Accept-Language", "de-DE");
            client.AddDefaultHeader("Culture", "de-DE");
        }
    }
}
