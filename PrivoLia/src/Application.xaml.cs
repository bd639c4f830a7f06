/*
 * Starts the application as a single instance guarded by a named system mutex. The constructor
 * stops early when no settings exist; otherwise it prepares the profile directory, startup JIT
 * profiling and the environment. OnStartup tries to take the mutex. A second instance passes its
 * command-line arguments to the running one and then shuts down in Application_Startup, while the
 * first instance creates the main window. OnExit releases the mutex only if this process took it.
 */
using System;
using System.Threading;
using System.Windows;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using log4net;

namespace PrivoLia
{
    /// <summary>
    /// Interaction logic for Application.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string MUTEX_ID = "{3db42e1f-3d27-4dfe-a3b4-6110cfeab2f2}";
        private static  readonly ILog log = LogManager.GetLogger(typeof(App));
        /// <summary>
        /// Created with initial ownership requested. If another instance already created it, this
        /// process does not own it, and WaitOne in OnStartup decides.
        /// </summary>
        private static readonly Mutex mutex = new Mutex(true, MUTEX_ID);
        private static bool mutexAcquired    = false;
        private bool        _exitEarly; 
        public  App()
        {
            if (!SettingsService.Exists)
            {
                 log.Info("Application not configured - closing");
                _exitEarly = true;  // too early for shutdown ... wait until OnStartup is called
                return;
            }

            log.Debug("preparing environment");
            // APP user has to own the profile dir, because the AGENT Service started as SYSTEM does not have write permissions
            try
            {
                System.IO.Directory.CreateDirectory(PathNames.ProfileRootDir_Agent);
                // Multicore JIT profiling records the methods compiled at startup into
                // Startup.Profile and uses that file to precompile them on later starts; a failure
                // here is only logged.
                System.Runtime.ProfileOptimization.SetProfileRoot(PathNames.ProfileRootDir_Agent);
                System.Runtime.ProfileOptimization.StartProfile("Startup.Profile");
            }
            catch (Exception e)
            {
                log.Warn(e);
            }
            EnvironmentUtil.PrepareEnvironment();
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            if (_exitEarly)
            {
                Shutdown();
                return;
            }

            log.Info("Preparing application");

            try
            {
                // A zero timeout makes WaitOne return at once instead of blocking behind a running
                // instance.
                mutexAcquired = mutexAcquired || mutex.WaitOne(TimeSpan.Zero, true);
                if (!mutexAcquired)
                {
                    log.Info("Found existing instance");
                    var args = Environment.GetCommandLineArgs();
                    // The first argument is the executable path, so arguments are forwarded only
                    // when something follows it.
                    if (args != null && args.Length > 1)
                    {
                        InterProcessCommunicator.Send(args);
                    }
                }
                // base.OnStartup raises the Startup event, so a second instance still reaches
                // startup handling, where Application_Startup shuts it down.
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                log.Warn("Error setting up application", ex);
                Shutdown();
            }


        }

        protected override void OnExit(ExitEventArgs e)
        {
            // ReleaseMutex throws when the calling thread does not own the mutex, hence the check.
            if (mutexAcquired)
            {
                mutex.ReleaseMutex();
            }
            mutex.Dispose();
            base.OnExit(e);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (mutexAcquired)
            {
                log.Info("No existing instance found - starting full application");
                new AgentMainWindow();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }
    }
}
