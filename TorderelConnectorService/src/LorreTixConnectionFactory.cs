/*
 * Holds the session's auth state: the tenant, plus bearer and refresh tokens with UTC expiries,
 * which LoginService writes and ResetAuthData clears. It also builds a new RestSharp client on
 * each call. The headers are copied from that state when the client is created, so clients built
 * before login or after logout do not pick up later changes.
 */
using DE.Zalritec.Torderel.Configuration;
using log4net;
using RestSharp;
using System;

namespace TorderelConnectorService
{
    public abstract class LorreTixConnectionFactory
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LorreTixConnectionFactory));
        private readonly SettingsModel settings;
        public string TenantId { get; set; }
        public string BearerToken { get; set; }
        public DateTime? BearerTokenExpiry { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? RefreshTokenExpiry { get; set; }
        /// <summary>
        /// Clears the tenant and all token data but keeps BaseUrl and settings, so the factory
        /// stays usable for the next login.
        /// </summary>
        public void ResetAuthData()
        {
            BearerToken = null;
            TenantId = null;
            BearerTokenExpiry = null;
            RefreshToken = null;
            RefreshTokenExpiry = null;
        }

        public Uri BaseUrl { get; set; }

        public LorreTixConnectionFactory(SettingsModel settings)
        {
            log.Debug("Creating new " + GetType().Name);
            this.settings = settings;
        }

        public virtual RestClient GetRestClient()
        {
            return GetRestClient(BaseUrl);
        }

        /// <summary>
        /// Each flag lets a caller leave one header out; the Authorization and tenant headers are
        /// added only when their values are non-empty.
        /// </summary>
        public RestClient GetRestClient(Uri baseUrl, bool includeAuthentication = true, bool includeTenantId = true, bool includeApplicationIdentifier = true)
        {
            var clientOptions = new RestClientOptions();
            if (null != baseUrl) { clientOptions.BaseUrl = baseUrl; }
            // The timeout setting is in seconds, for example 30 becomes a 30-second timeout; null
            // keeps RestSharp's default.
            if (settings.TimeoutLorreTix != null) { clientOptions.Timeout = TimeSpan.FromSeconds(settings.TimeoutLorreTix.Value); }
            ConnectionFactoryTools.AddProxy(clientOptions, settings);
            var client = new RestClient(clientOptions);
            ConnectionFactoryTools.SetDefaults(client);

            //Workflow creator operations must not use Bearer, admin operations must use it
            if (includeAuthentication && !string.IsNullOrEmpty(BearerToken))
            {
                // The value is sent verbatim, so it must already include the "Bearer " prefix, as
                // LoginService stores it.
                client.AddDefaultHeader("Authorization", BearerToken);
            }

            if (includeTenantId && !string.IsNullOrEmpty(TenantId))
            {
                client.AddDefaultHeader("tenant", TenantId);
            }

            if (includeApplicationIdentifier)
            {
                client.AddDefaultHeader("ApplicationIdentifier", "YOUR_APPLICATION_IDENTIFIER");
            }

            return client;
        }
    }
}
