using System;
using System.IO;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using log4net;

namespace PrivoLia
{
    /// <summary>
    /// Creates the folders the agent writes to before the main window starts: the user's
    /// application folder with its log folder, and the folder of a database file set in the
    /// settings (the default database lies in the application folder).
    /// </summary>
    internal static class EnvironmentUtil
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EnvironmentUtil));

        public static void PrepareEnvironment()
        {
            try
            {
                Directory.CreateDirectory(PathNames.LogsDir);
                var dbPath = SettingsService.GetInstance().Settings.DBPath;
                if (!string.IsNullOrEmpty(dbPath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dbPath)));
                }
            }
            catch (Exception e)
            {
                log.Warn(e);
            }
        }
    }
}
