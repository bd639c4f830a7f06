/*
 * Builds RestSharp clients for the Torderel API areas from shared settings. Each public getter
 * assembles a base URI from the configured protocol, host and port plus its own fixed path. It
 * then hands the URI to GetBaseClient, which applies the timeout, logging and certificate
 * handling. When the credential provider has saved credentials, GetBaseClient also adds basic
 * authentication. Every call returns a new client that the caller owns.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using log4net;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using RestSharp;
using DE.Zalritec.Torderel.Configuration;
using RestSharp.Authenticators;
using System.Net.Security;

namespace DE.Zalritec.Torderel.TorderelLib
{
    public class TorderelConnectionFactory
    {
        private readonly SettingsModel settings;
        private readonly ITorderelCredentialProvider torderelCredentialProvider;

        private static readonly ILog log = LogManager.GetLogger(typeof(TorderelConnectionFactory));

        public TorderelConnectionFactory(SettingsModel settings, ITorderelCredentialProvider torderelCredentialProvider)
        {
            log.Debug("Creating new TorderelConnectionFactory");

            this.settings = settings;
            this.torderelCredentialProvider = torderelCredentialProvider;
        }

        public RestClient GetDmsClient()
        {
            var baseUrl = new UriBuilder
            {
                Scheme = settings.TorderelConnectProtocol?.Trim().ToLower().Replace("://",""),
                Host = settings.TorderelConnectHost,
                Path = "torderel/api/dms/v2",
                Port = int.Parse(settings.TorderelConnectPort),
            }.Uri;
            return GetBaseClient(baseUrl);
        }

        public RestClient GetMasterDataApiClient()
        {
            var baseUrl = new UriBuilder
            {
                Scheme = settings.TorderelConnectProtocol?.Trim().ToLower().Replace("://",""),
                Host = settings.TorderelConnectHost,
                Path = "torderel/api/master-data/v1",
                Port = int.Parse(settings.TorderelConnectPort)
            }.Uri;
            return GetBaseClient(baseUrl);
        }

        public RestClient GetLawApiClient()
        {
            var baseUrl = new UriBuilder
            {
                Scheme = settings.TorderelConnectProtocol?.Trim().ToLower().Replace("://",""),
                Host = settings.TorderelConnectHost,
                Path = "torderel/api/law/v1",
                Port = int.Parse(settings.TorderelConnectPort)
            }.Uri;
            return GetBaseClient(baseUrl);
        }

        /// <summary>
        /// Targets the domains sub-path beneath the same dms/v2 base that GetDmsClient uses.
        /// </summary>
        public RestClient GetDomainsApiClient()
        {
            var baseUrl = new UriBuilder
            {
                Scheme = settings.TorderelConnectProtocol?.Trim().ToLower().Replace("://", ""),
                Host = settings.TorderelConnectHost,
                Path = "torderel/api/dms/v2/domains",
                Port = int.Parse(settings.TorderelConnectPort)
            }.Uri;
            return GetBaseClient(baseUrl);
        }

        public RestClient GetResponsibilityApiClient()
        {
            var baseUrl = new UriBuilder
            {
                Scheme = settings.TorderelConnectProtocol?.Trim().ToLower().Replace("://", ""),
                Host = settings.TorderelConnectHost,
                Path = "torderel/api/master-data/v1/responsibilities",
                Port = int.Parse(settings.TorderelConnectPort)
            }.Uri;
            return GetBaseClient(baseUrl);
        }

        public RestClient GetOrderManagementClient()
        {
            var baseUrl = new UriBuilder
            {
                Scheme = settings.TorderelConnectProtocol?.Trim().ToLower().Replace("://", ""),
                Host = settings.TorderelConnectHost,
                Path = "torderel/api/order-management/v1",
                Port = int.Parse(settings.TorderelConnectPort)
            }.Uri;
            return GetBaseClient(baseUrl);
        }

        private RestClient GetBaseClient(Uri baseUrl, bool useBasicAuthOnDebug = true)
        {
            // Default credentials stay on unless basic authentication replaces them below; without
            // a configured timeout, each request gets 30 seconds.
            var options = new RestClientOptions(baseUrl)
            {
                UseDefaultCredentials = true,
                Timeout = TimeSpan.FromSeconds(settings.TimeoutTorderelConnect ?? 30),
                Interceptors = [
                    new RestLoggingInterceptor()
                ],
            };
            // Reading .Value requires the trust-all setting to be set; when it is true, the
            // callback accepts every server certificate whatever its errors.
            if (settings.TorderelConnectTrustAllSSLCerts.Value)
            {
                log.Debug("Certificate validation will be skipped");
                options.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
            }

            // With no host configured, the timeout drops to 20 milliseconds, so requests fail
            // almost at once instead of waiting the full timeout.
            if (string.IsNullOrWhiteSpace(settings.TorderelConnectHost))
            {
                options.Timeout = TimeSpan.FromMilliseconds(20);
            }

            RestClient client = new(options);
            // RestSharp reads the options when the client is constructed, so after switching to
            // basic authentication the first client is disposed and a new one is built from the
            // updated options.
            if (torderelCredentialProvider != null && torderelCredentialProvider.HasSavedCredentials)
            {
                NetworkCredential credentials = torderelCredentialProvider.GetCredentials();

                // Only the user name is logged; the password goes solely to the authenticator.
                log.Debug("using custom authentication with username " + credentials.UserName);
                options.UseDefaultCredentials = false;
                options.Authenticator = new HttpBasicAuthenticator(credentials.UserName, credentials.Password);

                client.Dispose();
                client = new RestClient(options);
            }


            return client;
        }
    }
}
