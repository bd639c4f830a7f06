/*
 * Builds RestSharp clients for the update component from stored settings: each call creates a new
 * client with the configured timeout and proxy, then applies shared defaults.
 */
using DE.Zalritec.Torderel.Configuration;
using log4net;
using RestSharp;
using System;

namespace TorderelConnectorService.Update
{
    /// <summary>
    /// handles easy rest setup
    /// </summary>
    public class UpdateConnectionFactory : global::Update.IUpdateConnectionFactory
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UpdateConnectionFactory));

        private readonly SettingsModel settings;

        public UpdateConnectionFactory(SettingsModel settings)
        {
            log.Debug("Creating new " + GetType().Name);

            this.settings = settings;
        }

        public RestClient GetRestClient()
        {
            // A timeout of 30 in the settings becomes 30 seconds; with no value, Timeout stays
            // null and no limit is set here.
            var clientOptions = new RestClientOptions()
            {
                Timeout = settings.TimeoutLorreTix is int timeout ? TimeSpan.FromSeconds(timeout) : null
            };

            // The proxy is set on the options before the client is built from them.
            ConnectionFactoryTools.AddProxy(clientOptions, settings);

            var restClient = new RestClient(clientOptions);

            ConnectionFactoryTools.SetDefaults(restClient);

            return restClient;
        }
    }
}
