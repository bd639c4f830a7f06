/*
 * Reports whether the configured agent service is usable, and puts the outcome into an
 * AgentServiceInformation instead of throwing. When the service is disabled in settings, it
 * returns at once without any network call. Otherwise it checks availability and then the protocol
 * version through the shared client. Any failure is logged and kept in LastError, with
 * ConnectionAvailable set to false.
 */
using DE.Zalritec.Torderel.CommonLib.Models.Status;
using DE.Zalritec.Torderel.Configuration;

namespace TorderelAgent.Remote.Client
{
    public class AgentServiceConnectionChecker
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly TorderelAgentClient client;

        public AgentServiceConnectionChecker(TorderelAgentClient client)
        {
            this.client = client;
        }

        public AgentServiceInformation GetAgentServiceInformation(SettingsModel settings)
        {
            var info = new AgentServiceInformation();

            if (!settings.AgentServiceEnabled)
            {
                info.ConnectionAvailable = false;
                info.LastError = new System.NotSupportedException("Not configured");
                return info;
            }

            try
            {
                // Both checks report failure by throwing into the catch below, so a failed
                // availability check skips the version check.
                if (!client.IsAvailable())
                {
                    throw new System.Exception("Connection is inavailable");
                }

                if (!client.IsCorrectVersion())
                {
                    throw new System.Exception("Version mismatch");
                }

                info.LastError = null;
                info.ConnectionAvailable = true;
            }
            catch (System.Exception ex)
            {
                log.Warn(ex);
                info.LastError = ex;
                info.ConnectionAvailable = false;
            }

            return info;
        }
    }
}
