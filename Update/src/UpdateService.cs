/*
 * Runs periodic update checks and exposes their outcome as change-notifying properties and events.
 * Start creates a timer that calls DoUpdate, and TriggerUpdate and TriggerInitialUpdate reschedule
 * it to fire at once. DoUpdate asks UpdateInformationProvider for newer versions, stores them and
 * raises the update events. During a check, PropertyChanged is raised for each property as its
 * state changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Update
{
    public class UpdateService : INotifyPropertyChanged
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UpdateService));

        private readonly UpdateInformationProvider provider;
        /// <summary>
        /// Set by TriggerUpdate and cleared at the end of each DoUpdate run; it lets a manual check
        /// run while Enabled is false.
        /// </summary>
        private bool triggeredManually;
        private System.Threading.Timer timer;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool enabled = true;
        private bool _updateChecked = false;
        private bool updating;
        private string errorMessage;
        private List<UpdateFragment> updates;
        private UpdateFragment latestUpdate;
        
        public event Action<List<UpdateFragment>, UpdateFragment> UpdateAvailable;
        public event Action<List<UpdateFragment>, UpdateFragment> UpdateAvailableOnce;
        /// <summary>
        /// Makes UpdateAvailableOnce fire at most once per service instance, across any number of
        /// checks.
        /// </summary>
        private bool updateAvailableOnceTriggered = false;

        /// <summary>
        /// Queried on every check; a null delegate or a null result is sent as an empty identifier.
        /// </summary>
        public Func<string> ClientIdentifier { get; set; } = () => "";

        /// <summary>
        /// Takes the version from a constant and the channel, active flag and URL from settings,
        /// with signature validation on; UpdateActive must have a value, or .Value throws.
        /// </summary>
        public UpdateService(IUpdateConnectionFactory connectionFactory, DE.Zalritec.Torderel.Configuration.SettingsModel settings) : this(connectionFactory, DE.Zalritec.Torderel.CommonLib.Settings.Constants.ApplicationVersion, settings.UpdateChannel, true, settings.UpdateActive.Value, settings.UpdateUrl)
        {
        }

        public UpdateService(IUpdateConnectionFactory connectionFactory, string currentVersion, string channel, bool validateSignatures,
            bool automaticUpdatesEnabled, string updateUrl)
        {
            provider = new UpdateInformationProvider(connectionFactory, currentVersion, channel, validateSignatures, updateUrl);
            Enabled = automaticUpdatesEnabled;
        }

        public void Start()
        {
            // The first check runs after 20,000 ms (20 s), then every 18,000,000 ms (5 h).
            timer = new System.Threading.Timer(DoUpdate, null, 20000, 18000000);
        }

        public void TriggerUpdate()
        {
            triggeredManually = true;
            // Due time 0 runs a check now and restarts the 5 h period. Before Start the timer is
            // null and nothing runs, but the manual flag stays set for the next check.
            timer?.Change(0, 18000000);
        }

        public void TriggerInitialUpdate()
        {
            // Skipped once an update is known, and it leaves the manual flag alone, so a disabled
            // service stays idle.
            if (LatestUpdate == null)
            {
                timer?.Change(0, 18000000);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so property change events and the update events fire off
        /// the UI thread. A run started while another is still going waits for it to finish.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DoUpdate(Object state)
        {
            // MethodImplOptions.Synchronized takes its lock on this instance itself.
            log.Info($"Checking for updates on channel {provider.Channel}");

            if (!Enabled && !triggeredManually)
            {
                log.Info("Update check disabled");
                return;
            }

            // State is cleared before the download, so during a check Updates is empty and
            // IsUpdateAvailable is false.
            ErrorMessage = null;
            Updating = true;
            Updates = new List<UpdateFragment>();
            LatestUpdate = null;
            try
            {
                Updates = provider.GetUpdateInformation(ClientIdentifier?.Invoke() ?? "");
                if (Updates != null && Updates.Count > 0)
                {
                    // The provider sorts newest first, so index 0 is the highest version.
                    LatestUpdate = Updates[0];
                    UpdateAvailable?.Invoke(Updates, LatestUpdate);

                    if (!updateAvailableOnceTriggered)
                    {
                        UpdateAvailableOnce?.Invoke(Updates, LatestUpdate);
                        updateAvailableOnceTriggered = true;
                    }
                }
            }
            catch (Exception e)
            {
                // On failure Updates stays the empty list set above, and the message goes to
                // ErrorMessage.
                log.Warn("Update checking failed: " + e.ToString());
                ErrorMessage = e.Message;
            }

            Updating = false;
            triggeredManually = false;
            // Set after a failure too, so it means a check finished, not that it succeeded.
            UpdateChecked = true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                OnPropertyChanged();
            }
        }

        public bool UpdateChecked
        {
            get => _updateChecked;
            set
            {
                _updateChecked = value;
                OnPropertyChanged();
            }
        }

        public bool Updating
        {
            get => updating;
            set
            {
                updating = value;
                OnPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                OnPropertyChanged();
            }
        }

        public List<UpdateFragment> Updates
        {
            get => updates;
            set
            {
                updates = value;
                OnPropertyChanged();
            }
        }

        public UpdateFragment LatestUpdate
        {
            get => latestUpdate;
            set
            {
                latestUpdate = value;
                OnPropertyChanged();
                // IsUpdateAvailable is computed from this field and has no setter, so its change
                // is announced here.
                OnPropertyChanged(nameof(IsUpdateAvailable));
            }
        }

        public bool IsUpdateAvailable => LatestUpdate != null;


    }
}
