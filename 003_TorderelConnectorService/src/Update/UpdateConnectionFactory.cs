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
            // Settings must be loaded before the first client is built, because
            // TimeoutLorreTix.Value is read here and a null setting throws.
            var client = new RestClientOptions()
            {
                Timeout = TimeSpan.FromSeconds(settings.TimeoutLorreTix.Value)
            };

            // The proxy goes onto the options before the client exists, since the client takes its
            // options in the constructor.
            ConnectionFactoryTools.AddProxy(client, settings);

            var restClient = new RestClient(client);

            ConnectionFactoryTools.SetDefaults(restClient);

            return restClient;
        }
    }
}
