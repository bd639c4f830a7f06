/*
 * Computes every file and folder location the application uses, rebuilding each one on every read.
 * The bases are the user's roaming and local profile folders, the machine-wide program data
 * folder, and the executable's folder. Only the three base directory getters create their folder
 * when it is missing. Derived paths such as LogsDir or the cache folders are returned without
 * being created, though reading one creates its base folder as a side effect. User settings and
 * the database follow the roaming profile, while caches and connector profiles stay in the local
 * one.
 */
using System;
using System.IO;

namespace DE.Zalritec.Torderel.CommonLib.Settings
{
   public static class PathNames { 
        private const String DbFileName = "zalritec-torderel.db";
        private const String DbFileNameService = "zalritec-torderel-service.db";
        private const String SettingsFileName = "settings.json";
        private const String CustomAddresseesSourceFileName = "recipients.csv";
        private const String ApplicationDirAgent = @"FP DBS\Agent-Service";
        /// <summary>
        /// Used under both ApplicationData and LocalApplicationData, so both profile locations
        /// share this subfolder name despite the Roaming prefix.
        /// </summary>
        private const String RoamingApplicationDirName = @"Zalritec\Torderel-Connector";
        private const String LibDataDirName = "LibData";
        public static String RoamingApplicationDir {
            get {
                var roamingUserProfileDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RoamingApplicationDirName);
                // CreateDirectory also creates missing parent folders and does nothing for an
                // existing folder, so the Exists check only skips a redundant call.
                if (!Directory.Exists(roamingUserProfileDir)) {
                    Directory.CreateDirectory(roamingUserProfileDir);
                }
                return roamingUserProfileDir;
            }
        }

        public static String LocalApplicationDataDir {
            get {
                var localUserProfileDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), RoamingApplicationDirName);
                if (!Directory.Exists(localUserProfileDir)) {
                    Directory.CreateDirectory(localUserProfileDir);
                }
                return localUserProfileDir;
            }
        }

        public static String LogsDir {
            get {
                return System.IO.Path.Combine(RoamingApplicationDir, "Logs");
            }
        }

        public static String LogsDebugTriggerFile { 
            get {
                return System.IO.Path.Combine(LogsDir, "log-debug.json");
            }
        }

        /// <summary>
        /// Resolved against the AppDomain base directory instead of a profile. It shares its file
        /// name with DatabaseFile but sits in the LibData subfolder.
        /// </summary>
        public static String LocalTemplateDatabase {
            get {
                var appDir = AppDomain.CurrentDomain.BaseDirectory;
                return System.IO.Path.Combine(appDir, LibDataDirName, DbFileName);
            }
        }

        public static String CacheDirForSignatureOptions { 
            get {
                return System.IO.Path.Combine(LocalApplicationDataDir, "cache");
            }
        }

        public static String CacheDirForDocs {
            get {
                return System.IO.Path.Combine(LocalApplicationDataDir, "docCache");
            }
        }
        public static String CacheDirForEvents {
            get {
                return System.IO.Path.Combine(LocalApplicationDataDir, "event-cache");
            }
        }
        public static String ProfileRootDir_Connector {
            get {
                return System.IO.Path.Combine(LocalApplicationDataDir, "profile-connectors");
            }
        }

        public static String ProfileRootDir_Agent {
            get {
                return System.IO.Path.Combine(LocalApplicationDataDir, "profile-agent");
            }
        }

        /// <summary>
        /// Lives in the roaming folder, for example
        /// AppData\Roaming\Zalritec\Torderel-Connector\zalritec-torderel.db under the user's
        /// profile.
        /// </summary>
        public static String DatabaseFile {
            get {
                return System.IO.Path.Combine(RoamingApplicationDir, DbFileName);
            }
        }
        public static String LocalRoamingCustomAddresseesSource { 
            get {
                return System.IO.Path.Combine(RoamingApplicationDir, CustomAddresseesSourceFileName);
            } 
        }
       
        public static String LocalRoamingSettingsFileName {
            get {
                return System.IO.Path.Combine(RoamingApplicationDir, SettingsFileName);
            }
        }

        public static String AgentServiceDatabase {
            get {
                var appDir = AgentServiceDir;
                return System.IO.Path.Combine(appDir, DbFileNameService);
            }
        }

        public static String AgentServiceLogDir {
            get {
                return System.IO.Path.Combine(AgentServiceDir, "logs");
            }
        }

        /// <summary>
        /// Public so callers can use the bare file name; AgentServiceConfigFile joins it to the
        /// agent directory.
        /// </summary>
        public const String AGENT_SERVICE_CONFIG_FILE_NAME = "agent-service-settings.json";
        public static String AgentServiceConfigFile {
            get {
                return System.IO.Path.Combine(AgentServiceDir, AGENT_SERVICE_CONFIG_FILE_NAME);
            }
        }

        public static String AgentServiceDir {
            get {
                // Machine-wide, so the agent service database, logs and config are shared by all
                // users of the machine. Creating the folder throws if the process cannot write to
                // CommonApplicationData.
                var appDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationDirAgent);
                if(!Directory.Exists(appDir)) {
                    Directory.CreateDirectory(appDir);
                }
                
                return appDir;
                }
        }


    }
}
