using System;

namespace DE.Zalritec.Torderel.CommonLib.Settings
{
    public static class Constants
    {
        public static string ApplicationVersion => typeof(Constants).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Supported protocols of the Torderel connection; the first one is the default.
        /// </summary>
        public static readonly string[] Protocols = { "https://", "http://" };

        /// <summary>
        /// Public keys that licence signatures are checked against. None is shipped here.
        /// </summary>
        public static readonly string[] LICENSE_SIG_PUB_KEYS = new string[0];

        public static string APDDATA_DIR => PathNames.RoamingApplicationDir;

        public static string LOG_DIR => PathNames.LogsDir;

        public static string USER_AGENT => "Torderel-Connector/" + ApplicationVersion;

        /// <summary>
        /// Until when the demo link is offered; no demo link is offered.
        /// </summary>
        public static readonly DateTime FP_SIGN_2_DEMO_LINK_EXPIRY = DateTime.MinValue;

        public static class AgentService
        {
            public const string PROTOCOL_VERSION = "1";
        }
    }
}
