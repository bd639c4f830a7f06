/*
 * Produces the updates newer than the running version for one channel. It downloads the update
 * list and a signature from the same URL with ".sig" appended, and UpdateParser verifies and
 * parses them. It then keeps the versions of one fixed product, filters them by channel and
 * version, and orders them newest first. A missing signature only matters when signature
 * validation is on, because the parser then rejects the data.
 */
using System.Collections.Generic;
using System.Linq;
using Update.Exceptions;

namespace Update
{
    public class UpdateInformationProvider
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UpdateInformationProvider));

        private readonly IUpdateConnectionFactory _connectionFactory;
        private readonly string _channel;
        private readonly bool _validateSignatures;
        private readonly string _updateUrl;
        private readonly System.Version _currentVersion = new System.Version();

        public UpdateInformationProvider(IUpdateConnectionFactory connectionFactory, string currentVersion,
            string channel, bool validateSignatures, string updateUrl)
        {
            _connectionFactory = connectionFactory;
            // System.Version throws for a null or malformed string, so a bad version fails here at
            // construction.
            _currentVersion = new System.Version(currentVersion);
            _channel = channel;
            _validateSignatures = validateSignatures;
            _updateUrl = updateUrl;
        }

        public string Channel => _channel;

        public virtual List<UpdateFragment> GetUpdateInformation(string clientIdentifier)
        {
            log.Info("Downloading update information");
            var downloader =
                new UpdateDownloader(_updateUrl,
                    _updateUrl + ".sig", _connectionFactory);
            log.Debug("Downloading data");
            var data = downloader.DownloadUpdateInformation(clientIdentifier);

            byte[] signature = null;
            // A failed signature download is only logged; signature stays null and ParseUpdateData
            // decides whether that is fatal.
            try
            {
                signature = downloader.DownloadUpdateInformationSignature();
            }
            catch (System.Exception ex)
            {
                log.Warn("Could not download signature: " + ex.Message);
            }

            log.Info("Parsing update information");
            // The parser gets a single PEM-encoded public key, and signatures are accepted only if
            // they verify against it.
            UpdateParser parser = new UpdateParser(new string[]
            {
                "\r\n-----BEGIN PUBLIC KEY-----\r\nMIICIjANBgkqhkiG9w0BAQEFAAOCAg8AMIICCgKCAgEA9bfS0iTYgNXopA/feS0H\r\noomEdEtDl/77IPSPHDSFhFmABXEroPqdB5+sD5uzK82yF1wHDyLgeTqzKfZfyJgL\r\n1F3OtspZ13Wr8T+qTgl8cIlBVjz/r6Lc384kaoeZOJVodRZnPMGRE1KLiH2g9cI7\r\nUH2yuPTSHmbbbjh1wVZYFHaUhYwXdfKxcgFMvK8y93V77bSrCEeRzNv7iNVUA9CV\r\n+JlMQB5Q+lWQ6nUTwBIln3Sxe6pTIivi9OklowdlQDuKAwLeYgHltW1to5JS+2e7\r\nc5w8h12CPVcsKavG65FcUI7+yEf/YXj3NwSpbmOMvgk3N+mNAyscvUZYOn8ogfnX\r\nUA4juxM0kOFtDT2pKtWfGzH/EGeCWDMPaPE5qKfKGdgbkNavYSNoMEn/9oGvPqb5\r\nQUXRaDaiELyDbb4tqEtgIekk0fwnGIxiiHGpG91fNLXsswNsX4RMzCI1ERrZ5YLX\r\ngzQZPZESi6FEWoVDf070lkOO/uhy8tjeB1tE+rfGDd8NHF+UM6rsPorcKU+E7RLa\r\n1lyrWikSsUdK5DU9ao8hrw9SX2stgjmCShkEJUjhDTkmhC2IgaakKWPYsM4WxfRI\r\n4vX8Dpm4SNIJ2sWxdd1PXWK2g7qil6DewAqBvYB+FQX9IfDPcyHiD17qtUnr1Tgc\r\nrLdR8cciwHf9Y0hZnJXjqU0CAwEAAQ==\r\n-----END PUBLIC KEY-----"
            });

            // If no product matches the fixed ProductUid, FirstOrDefault yields null and the ??
            // substitutes an empty list.
            List<UpdateFragment> updates = parser
                .ParseUpdateData(data, signature, _validateSignatures)
                .Where(prod => prod.ProductUid == "6f535c22-3ee1-4e10-8dfb-35fe82dcf168")
                .Select(prod => prod.Versions).FirstOrDefault() ?? new List<UpdateFragment>();
            log.Debug("Sorting " + updates?.Count() + " updates");

            // Channels match case-insensitively, and versions compare numerically per component.
            // With current 1.2 and fragments 1.10, 1.3 and 1.2, only 1.10 and 1.3 remain, in that
            // order, so index 0 is the newest. A Version that does not parse throws out of this
            // method.
            updates = updates
                ?.Where(update => string.Equals(update.Channel, _channel, System.StringComparison.InvariantCultureIgnoreCase))
                .Where(((UpdateFragment upd) => new System.Version(upd.Version) > _currentVersion))
                .OrderByDescending((upd) => new System.Version(upd.Version))
                .ToList();

            // Mutates the fragments in place: null URLs become empty strings and comments are
            // trimmed.
            foreach (var update in updates)
            {
                update.DownloadUrl = update.DownloadUrl ?? "";
                update.MarketingUrl = update.MarketingUrl ?? "";
                update.InformationUrl = update.InformationUrl ?? "";
                update.Comment = update.Comment?.Trim();
            }

            log.Debug(updates.Count().ToString() + " updates available");
            if (updates.Count > 0)
            {
                log.Info("New update available");
            }

            return updates;
        }
    }
}
