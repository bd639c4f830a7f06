using RestSharp;
using DE.Zalritec.Torderel.Configuration;
using License;
using System;
using Update;

namespace TorderelConnectorService
{
    public class LorreTixConnectionFactoryV2 : LorreTixConnectionFactory, ILicenseConnectionFactory, IUpdateConnectionFactory
    {
        /// <summary>
        /// The lazy singleton has no lock, so two threads calling at once can each build an
        /// instance. Settings passed on any later call are ignored.
        /// </summary>
        private static LorreTixConnectionFactoryV2 instance;

        public static LorreTixConnectionFactoryV2 GetInstance(SettingsModel settings)
        {
            if(instance == null)
            {
                instance = new LorreTixConnectionFactoryV2(settings);
            }
            return instance;
        }

        private LorreTixConnectionFactoryV2(SettingsModel settings) : base(settings)
        {
            // Overrides whatever base URL the base constructor set; the license, user and auth
            // clients below use their own hosts instead.
            BaseUrl = new Uri("https://workflow.fp-sign.com/api/v2");
        }

        public RestClient GetLicenseRestClient()
        {
            return GetRestClient(
                new Uri("https://license.fp-dbs.net/fp-sign"),
                true,
                true,
                true
                );
        }

        public RestClient GetUserRestClient()
        {
            return GetRestClient(
                new Uri("https://user.fp-sign.com/api/v2"),
                true,
                true,
                true
                );
        }

        public RestClient GetAuthRestClient()
        {
            return GetRestClient(
                new Uri("https://auth.fp-sign.com/api/v2"),
                true,
                true,
                true
                );
        }

        public override RestClient GetRestClient()
        {
            return base.GetRestClient();
        }
    }
}
