/*
 * Supplies no saved credentials: GetCredentials returns null, so HasSavedCredentials is false and
 * TorderelConnectionFactory keeps the default credentials instead of switching to basic
 * authentication.
 */
using DE.Zalritec.Torderel.Configuration;
using System.Net;

namespace DE.Zalritec.Torderel.TorderelLib
{
    public class DefaultTorderelCredentialProvider : ITorderelCredentialProvider
    {
        private readonly SettingsModel settings;

        public DefaultTorderelCredentialProvider(SettingsModel settings)
        {
            this.settings = settings;
        }

        public bool HasSavedCredentials => GetCredentials() != null;

        public NetworkCredential GetCredentials()
        {
            return null;
        }
    }
}
