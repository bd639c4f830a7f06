/*
 * Checks the Torderel Connect server with a new TorderelConnector built for each call from
 * settings, a default credential provider and the offline domains service. GetDmsInformation
 * returns an all-false result without any network call when no host is set.
 * DoTorderelConnectionCheck succeeds only if both the connector version and the DMS version can be
 * read.
 */
using DE.Zalritec.Torderel.Configuration;
using log4net;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.Configuration.Models.Status;
using TorderelConnectorService.Torderel;

namespace TorderelConnectorService
{
    public static class TorderelConnectionChecker
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TorderelConnectionChecker));

        /// <summary>
        /// - Is Host present?
        /// - Do torderel connector, dokumentenablage and dms version match?
        /// </summary>
        public static DmsInformation GetDmsInformation(SettingsModel settings)
        {
            // Null settings and a blank host both take this branch.
            if (string.IsNullOrWhiteSpace(settings?.TorderelConnectHost))
            {
                return new DmsInformation() { TorderelConnectAvailable = false, DmsInstalled = false, DokabInstalled = false, StatusSupported = false, RevisionsSupported = false };
            }
            var connector = new TorderelConnector(new TorderelConnectionFactory(settings, new DefaultTorderelCredentialProvider(settings)), DomainsService.OfflineDomainsService);
            var dmsInfo = connector.GetDmsInformation();
            // Non-empty status lists get a blank entry at the front, for example ["Entwurf",
            // "Final"] becomes ["", "Entwurf", "Final"]; null or empty lists are left unchanged.
            if (dmsInfo.StatusValues?.Count > 0)
            {
                dmsInfo.StatusValues.Insert(0, "");
            }
            return dmsInfo;
        }

        /// <summary>
        /// Does not check for a missing host first. It stops at the first null answer, so the DMS
        /// version is never requested when the connector version is unavailable.
        /// </summary>
        public static bool DoTorderelConnectionCheck(SettingsModel settings)
        {
            log.Info("Checking connection to torderel connect");
            var connector = new TorderelConnector(new TorderelConnectionFactory(settings, new DefaultTorderelCredentialProvider(settings)), DomainsService.OfflineDomainsService);
            var version = connector.GetVersion();
            if (version == null)
            {
                log.Warn("Connection failed");
                return false;
            }
            log.Info($"Connection to {version.VersionName} successful");
            var dmsVersion = connector.GetDmsVersion();
            if (dmsVersion == null)
            {
                log.Warn("Connection to DMS API failed");
                return false;
            }
            return true;
        }
    }
}
