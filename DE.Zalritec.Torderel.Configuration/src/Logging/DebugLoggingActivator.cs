using System;
using System.IO;
using System.Threading;
using DE.Zalritec.Torderel.CommonLib.Settings;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;

namespace DE.Zalritec.Torderel.Configuration.Logging
{
    /// <summary>
    /// Debug logging for a limited time in every running program of the suite. Activate writes
    /// the trigger file (PathNames.LogsDebugTriggerFile) with the end time; each program holds one
    /// instance, which watches that file, lowers the root logger to Debug until the end time and
    /// then restores the configured level and removes the file.
    /// </summary>
    public class DebugLoggingActivator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DebugLoggingActivator));
        private static readonly TimeSpan Duration = TimeSpan.FromMinutes(10);

        private readonly object lockHelper = new object();
        private readonly FileSystemWatcher watcher;
        private readonly Timer endTimer;
        private Level configuredLevel;

        public DebugLoggingActivator()
        {
            Directory.CreateDirectory(PathNames.LogsDir);
            endTimer = new Timer(_ => Apply());
            watcher = new FileSystemWatcher(PathNames.LogsDir, Path.GetFileName(PathNames.LogsDebugTriggerFile));
            watcher.Created += (s, e) => Apply();
            watcher.Changed += (s, e) => Apply();
            watcher.Deleted += (s, e) => Apply();
            watcher.EnableRaisingEvents = true;
            Apply();
        }

        /// <summary>
        /// Starts debug logging from now for ten minutes. The state is not used (timer callback
        /// form).
        /// </summary>
        public static void Activate(object state)
        {
            Directory.CreateDirectory(PathNames.LogsDir);
            File.WriteAllText(PathNames.LogsDebugTriggerFile,
                JsonConvert.SerializeObject(new Trigger { ActiveUntil = DateTime.UtcNow + Duration }));
        }

        private void Apply()
        {
            lock (lockHelper)
            {
                try
                {
                    var until = File.Exists(PathNames.LogsDebugTriggerFile)
                        ? JsonConvert.DeserializeObject<Trigger>(File.ReadAllText(PathNames.LogsDebugTriggerFile))?.ActiveUntil
                        : null;
                    var repository = (Hierarchy)LogManager.GetRepository();
                    if (until > DateTime.UtcNow)
                    {
                        if (configuredLevel == null)
                        {
                            configuredLevel = repository.Root.Level;
                            if (configuredLevel > Level.Debug)
                                repository.Root.Level = Level.Debug;
                            repository.RaiseConfigurationChanged(EventArgs.Empty);
                            log.Info("Debug logging active until " + until.Value.ToLocalTime());
                        }
                        endTimer.Change(until.Value - DateTime.UtcNow, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        if (configuredLevel != null)
                        {
                            repository.Root.Level = configuredLevel;
                            configuredLevel = null;
                            repository.RaiseConfigurationChanged(EventArgs.Empty);
                            log.Info("Debug logging ended");
                        }
                        if (until != null)
                            File.Delete(PathNames.LogsDebugTriggerFile);
                    }
                }
                catch (Exception e)
                {
                    // A file still being written is read again on its next change event.
                    log.Warn("Could not apply debug logging trigger: " + e.Message, e);
                }
            }
        }

        private class Trigger
        {
            public DateTime ActiveUntil { get; set; }
        }
    }
}
