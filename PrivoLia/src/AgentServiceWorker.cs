/*
 * Polls a remote agent service for events on behalf of the logged-in user and republishes them as
 * .NET events. StartWork runs an endless cycle on the calling thread: it raises WorkStarted,
 * fetches and dispatches events through GetEvents, raises WorkFinished, then waits up to about ten
 * minutes. TriggerUpdate asks the service to refresh on a separate background thread and watches
 * the service's data version. It then sets the shared updateTriggered flag, which cuts the current
 * wait short so the next fetch starts within half a second.
 */
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Events;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.TorderelConnectorService;
using log4net;
using System;
using System.Collections.Generic;

using System.Threading;
using DE.Zalritec.Torderel.ConnectorUI;
using DE.Zalritec.Torderel.TorderelLib;
using System.Net.Mime;
using System.Windows;
using TorderelAgentClient = TorderelAgent.Remote.Client.TorderelAgentClient;

namespace PrivoLia
{
    public class AgentServiceWorker
    {
        private readonly TorderelAgentClient torderelAgentClient;
        private readonly LoginService loginService;
        private const int SleepInterval = 500;
        private static readonly ILog log = LogManager.GetLogger(typeof(AgentServiceWorker));
        public event Action<Event> ProcessingFinished;
        public event Action WorkStarted;
        public event Action WorkFinished;
        public event Action<string> WorkError;
        /// <summary>
        /// Set only by StartWork and true while GetEvents runs; no change notification is raised
        /// when it flips.
        /// </summary>
        public bool Working { get; private set; }

        /// <summary>
        /// Written by the TriggerUpdate thread and read by the StartWork wait loop; StartWork
        /// clears it before each fetch.
        /// </summary>
        private bool updateTriggered;

        public AgentServiceWorker(TorderelAgentClient torderelAgentClient, LoginService loginService)
        {
            this.torderelAgentClient = torderelAgentClient;
            this.loginService = loginService;
        }

        /// <summary>
        /// Never returns, so the caller has to give it a thread of its own. Each exception caught
        /// around GetEvents is logged, recorded through ContextHelper and passed to WorkError as a
        /// German message, and then the loop goes on.
        /// </summary>
        public void StartWork()
        {
            string version = typeof(Constants).Assembly.GetName().Version.ToString();
            log.Debug("Starting work... Version: " + version);

            while (true)
            {
                log.Debug("Working...");

                if (WorkStarted != null)
                    WorkStarted();

                // Clearing the flag before the fetch means the following wait only ends early for
                // a trigger that finishes after this point.
                updateTriggered = false;
                Working = true;
                try
                {
                    GetEvents();
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                    ContextHelper.PopulateCurrentContext(ex);

                    if (WorkError != null)
                        WorkError("Bei der Verarbeitung ist ein Fehler aufgetreten: " + ex.Message);
                }
                log.Debug("Work done.");
                Working = false;

                if (WorkFinished != null)
                    WorkFinished();

                // Sleeps in 500 ms steps while elapsed is at most 600,000 ms, which is 1,201
                // sleeps or about ten minutes. It stops after the first step in which
                // updateTriggered is true.
                int elapsed = 0;
                do
                {
                    System.Threading.Thread.Sleep(SleepInterval);
                    elapsed += SleepInterval;
                } while (elapsed <= (10 * 60 * 1000) && !updateTriggered);
            }
        }

        /// <summary>
        /// Fetch or dispatch failures, including exceptions thrown by subscribers, are logged as
        /// warnings and swallowed here, so StartWork's catch and its WorkError message are not
        /// reached for them.
        /// </summary>
        private void GetEvents()
        {
            try
            {
                IEnumerable<Event> events = torderelAgentClient.GetEvents(loginService.Username);
                foreach (Event evt in events)
                {
                    // Only ProcessingFinished and Warning events are forwarded; other event types are
                    // dropped without notice.
                    if (evt.EventType == EventType.ProcessingFinished && ProcessingFinished != null)
                        ProcessingFinished(evt);
                    else if (evt.EventType == EventType.Warning && WorkError != null)
                        WorkError(evt.Message);
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message, ex);
            }
        }

        private System.Threading.Thread dataVersionUpdateThread;
        private const int dataVersionMaxUpdateCount = 24;
        private const int dataVersionUpdateInterval = 2000;

        /// <summary>
        /// Calls made while the polling thread is still alive are ignored, so at most one update
        /// poll runs at a time.
        /// </summary>
        internal void TriggerUpdate()
        {
            try
            {
                if (dataVersionUpdateThread == null || !dataVersionUpdateThread.IsAlive)
                {
                    log.Debug("Starting short term update polling");
                    dataVersionUpdateThread = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            torderelAgentClient.TriggerUpdate(loginService.Username);
                            // The version read right after the trigger is the baseline. Polling
                            // stops once the service reports a different number, or after 24 reads
                            // 2,000 ms apart, which is about 48 seconds.
                            int previousVersion = torderelAgentClient.GetCurrentDataVersion();

                            int version;
                            int loopIteration = 0;
                            do
                            {
                                loopIteration++;
                                version = torderelAgentClient.GetCurrentDataVersion();
                                log.Debug("remoteVersion: " + version);
                                // The sleep follows every read, so even an immediate version
                                // change costs one 2-second pause.
                                System.Threading.Thread.Sleep(dataVersionUpdateInterval);
                            } while (version == previousVersion && loopIteration < dataVersionMaxUpdateCount);
                            
                            if (version == previousVersion)
                            {
                                log.Warn("no server-side version increment detected");
                            }

                            previousVersion = version;
                        }
                        catch (Exception ex)
                        {
                            log.Warn(ex);
                        }
                        finally
                        {
                            // Set in finally so the main loop wakes up after success, timeout or
                            // failure alike.
                            updateTriggered = true;
                        }
                    });

                    dataVersionUpdateThread.IsBackground = true;
                    dataVersionUpdateThread.Start();
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message, ex);
            }
        }
    }
}
