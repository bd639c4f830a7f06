/*
 * Builds RestSharp clients for the agent service from the settings held by the factory. Each call
 * to GetAgentApiClient creates a new client, which the caller owns and disposes. The base URL and
 * timeout come from the settings as they are at that moment.
 */
using DE.Zalritec.Torderel.Configuration;
using RestSharp;
using System;
using System.Net.Http;

namespace TorderelAgent.Remote.Client
{
    public class TorderelAgentConnectionFactory
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly SettingsModel settings;

        public TorderelAgentConnectionFactory(SettingsModel settings)
        {
            log.Debug($"Creating new TorderelAgentConnectionFactory");
            this.settings = settings;
        }

        public RestClient GetAgentApiClient()
        {
            var baseUrl = new UriBuilder
            {
                Scheme = settings.AgentServiceProtocol?.Trim().ToLower().Replace("://", ""),
                Host = settings.AgentServiceHost,
                Path = "api",
                Port = int.Parse(settings.AgentServicePort),
            }.Uri;
            return GetBaseClient(baseUrl, false);
        }

        private RestClient GetBaseClient(Uri baseUrl, bool useBasicAuthOnDebug = true)
        {
            // Requests carry the current Windows credentials, and the timeout defaults to 30
            // seconds when the setting is null.
            var options = new RestClientOptions(baseUrl)
            {
                UseDefaultCredentials = true,
                Timeout = TimeSpan.FromSeconds(settings.TimeoutTorderelConnect ?? 30),
            };

            // The trust-all setting must have a value; when it is true, every server certificate
            // is accepted.
            if (settings.AgentServiceTrustAllSSLCerts.Value)
            {
                log.Debug($"Certificate validation will be skipped");
                options.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
            }

            if (string.IsNullOrWhiteSpace(settings.AgentServiceHost))
            {
                // This causes a near instant timeout response resulting in fast connection timeout error message
                options.Timeout = TimeSpan.FromSeconds(.030);
            }

            return new RestClient(options);
        }
    }
}
