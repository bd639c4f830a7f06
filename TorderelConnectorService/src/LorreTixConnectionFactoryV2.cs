/*
 * Hands out one shared connection factory that builds RestSharp clients for the license, user and
 * auth services from URLs in a SettingsModel, while the workflow URL becomes the inherited
 * BaseUrl. Each of these client methods wraps its settings URL in a Uri and passes it, with three
 * flags set to true, to the inherited GetRestClient overload.
 */
using RestSharp;
using DE.Zalritec.Torderel.Configuration;
using License;
using System;
using Update;

namespace TorderelConnectorService
{
    public class LorreTixConnectionFactoryV2 : LorreTixConnectionFactory, ILicenseConnectionFactory, IUpdateConnectionFactory
    {
        private static LorreTixConnectionFactoryV2 instance;

        /// <summary>
        /// The first call creates the instance from its settings. Every later call returns that
        /// same instance and ignores the settings it is given.
        /// </summary>
        public static LorreTixConnectionFactoryV2 GetInstance(SettingsModel settings)
        {
            if(instance == null)
            {
                instance = new LorreTixConnectionFactoryV2(settings);
            }
            return instance;
        }

        private readonly SettingsModel settings;

        /// <summary>
        /// Address of the web application the browser opens for a token.
        /// </summary>
        public string AppUrl => settings.LorreTixAppUrl;

        private LorreTixConnectionFactoryV2(SettingsModel settings) : base(settings)
        {
            this.settings = settings;
            // new Uri throws if LorreTixWorkflowUrl is null or not an absolute URI, so a bad
            // setting fails on the first GetInstance call.
            BaseUrl = new Uri(settings.LorreTixWorkflowUrl);
        }

        public RestClient GetLicenseRestClient()
        {
            return GetRestClient(
                new Uri(settings.LicenseUrl),
                true,
                true,
                true
                );
        }

        public RestClient GetUserRestClient()
        {
            return GetRestClient(
                new Uri(settings.LorreTixUserUrl),
                true,
                true,
                true
                );
        }

        public RestClient GetAuthRestClient()
        {
            return GetRestClient(
                new Uri(settings.LorreTixAuthUrl),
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
