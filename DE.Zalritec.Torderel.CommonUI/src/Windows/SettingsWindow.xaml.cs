/*
 * Edits and saves the application settings in a dialog whose state lives in dependency properties
 * for XAML binding. The constructor wires the passed services, counts validation errors into
 * HasValidationErrors, fills Placeholders from the service and copies the proxy password into its
 * PasswordBox. Status checks run the public DmsInformationCallback or
 * AgentServiceInformationCallback on a worker thread. They marshal every dependency-property
 * access to the UI thread and toggle IsBusy around the call. OK writes placeholders and password
 * back into Settings and saves, or opens an export window instead when Ctrl is held; Cancel only
 * hides the window.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using TorderelConnectorService.Torderel;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.helpers;
using DE.Zalritec.Torderel.CommonLib.Models.Status;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.CommonUI.Properties;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Configuration.Logging;
using DE.Zalritec.Torderel.Configuration.Models.Status;
using DE.Zalritec.Torderel.TorderelConnectorService;
using License;
using log4net;
using Update;

namespace DE.Zalritec.Torderel.CommonUI.Windows
{
    /// <summary>
    ///     Interaktionslogik für SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingsWindow));

        /// <summary>
        /// The services are held in dependency properties so XAML bindings can reach them through
        /// the window.
        /// </summary>
        public static readonly DependencyProperty UpdateServiceProperty =
            DependencyProperty.Register("UpdateService", typeof(UpdateService), typeof(SettingsWindow));

        public static readonly DependencyProperty LoginServiceProperty =
            DependencyProperty.Register("LoginService", typeof(LoginService), typeof(SettingsWindow));

        public static readonly DependencyProperty LicenseServiceProperty =
            DependencyProperty.Register("LicenseService", typeof(LicenseService), typeof(SettingsWindow));

        /// <summary>
        /// Set true while a status check runs on a worker thread. It is reset in finally blocks, so
        /// an exception in a callback does not leave it set.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(SettingsWindow),
                new PropertyMetadata(false));

        /// <summary>
        /// The default comes from SettingsService.GetInstance() once, when this type is
        /// initialized. The constructor overwrites it with the instance passed in.
        /// </summary>
        public static readonly DependencyProperty SettingsServiceProperty =
            DependencyProperty.Register("SettingsService", typeof(SettingsService), typeof(SettingsWindow),
                new PropertyMetadata(SettingsService.GetInstance()));

        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(SettingsModel), typeof(SettingsWindow));

        public static readonly DependencyProperty NewPlaceholderTextProperty =
            DependencyProperty.Register("NewPlaceholderText", typeof(string), typeof(SettingsWindow),
                new PropertyMetadata(""));

        public static readonly DependencyProperty NewPlaceholderSignatureTextProperty =
            DependencyProperty.Register("NewPlaceholderSignatureText", typeof(string), typeof(SettingsWindow),
                new PropertyMetadata(""));

        /// <summary>
        /// The default collection is created once and is the default for every SettingsWindow. Each
        /// window reads that same instance until BtnAddCoordinates_Click assigns a new collection
        /// to it.
        /// </summary>
        public static readonly DependencyProperty PlaceholdersProperty =
            DependencyProperty.Register("Placeholders", typeof(ObservableCollection<WpfBindingStringWrapper>),
                typeof(SettingsWindow),
                new PropertyMetadata(new ObservableCollection<WpfBindingStringWrapper>()));

        /// <summary>
        /// Has the same single shared default as Placeholders. It is filled by the signature add
        /// button and emptied item by item by DeleteFromPlaceholdersSignature.
        /// </summary>
        public static readonly DependencyProperty PlaceholdersSignatureProperty =
            DependencyProperty.Register("PlaceholdersSignature", typeof(ObservableCollection<WpfBindingStringWrapper>),
                typeof(SettingsWindow),
                new PropertyMetadata(new ObservableCollection<WpfBindingStringWrapper>()));

        /// <summary>
        /// These default info objects are also created once and shared by every window, until a
        /// status check assigns its result.
        /// </summary>
        public static readonly DependencyProperty AgentServiceInformationProperty =
            DependencyProperty.Register("AgentServiceInformation", typeof(AgentServiceInformation),
                typeof(SettingsWindow),
                new PropertyMetadata(new AgentServiceInformation()));

        public static readonly DependencyProperty DmsInformationProperty =
            DependencyProperty.Register("DmsInformation", typeof(DmsInformation), typeof(SettingsWindow),
                new PropertyMetadata(new DmsInformation()));

        /// <summary>
        /// Kept equal to validationErrorCount &gt; 0 by the error handler registered in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty HasValidationErrorsProperty =
            DependencyProperty.Register("HasValidationErrors", typeof(bool), typeof(SettingsWindow),
                new PropertyMetadata(false));

        /// <summary>
        /// Both callbacks are called on a worker thread with the current SettingsModel, and their
        /// result is assigned on the UI thread. If a callback is null, its check only logs a
        /// warning.
        /// </summary>
        public Func<SettingsModel, DmsInformation> DmsInformationCallback;
        public Func<SettingsModel, AgentServiceInformation> AgentServiceInformationCallback;
        /// <summary>
        /// Number of validation errors currently reported under this window; it changes only in the
        /// constructor's error handler.
        /// </summary>
        private int validationErrorCount;


        public ResponsibilityService ResponsibilityService { get; set; }

        /// <summary>
        /// Built from Constants.Protocols when the window is created, so adding to or removing from
        /// this collection leaves the constant's own collection alone.
        /// </summary>
        public ObservableCollection<string> Protocols { get; private set; } =
            new ObservableCollection<string>(Constants.Protocols);

        public SettingsWindow(SettingsService settingsService, LoginService loginService, UpdateService updateService,
            LicenseService licenseService,
            ResponsibilityService responsibilityService)
        {
            log.Info("Init " + GetType().Name);
            // Must come first, because it creates txtProxyPassword, which is used a few lines
            // below.
            InitializeComponent();

            // The flag counts the errors of all fields, so it becomes false only once the last
            // remaining error is removed.
            Validation.AddErrorHandler(this, (s, args) =>
            {
                // Only bindings with NotifyOnValidationError raise the bubbling Validation.Error
                // event, so fields without it never change this count.
                if (args.Action == ValidationErrorEventAction.Added)
                    validationErrorCount++;
                else
                    validationErrorCount--;
                HasValidationErrors = validationErrorCount > 0;
            });

            
            // The SettingsService setter also clears Placeholders and refills it from this
            // service's PlaceholderKeywords.
            SettingsService = settingsService;
            // Settings is the model taken from the same service, and BtnOk_Click writes
            // placeholders and the proxy password into it before calling SaveSettings.
            Settings = settingsService.Settings;
            UpdateService = updateService;
            LoginService = loginService;
            LicenseService = licenseService;
            ResponsibilityService = responsibilityService;
            // Checking UpdateFinished covers an update that ended before the window existed.
            // Otherwise the handler runs when OnUpdatedFinished fires, and it moves itself to the
            // UI thread if needed.
            if (ResponsibilityService.UpdateFinished)
            {
                ResponsibilityService_OnUpdatedFinished();
            }
            else
            {
                ResponsibilityService.OnUpdatedFinished += ResponsibilityService_OnUpdatedFinished;
            }


            PreviewKeyDown += SettingsWindow_PreviewKeyDown;
            // PasswordBox.Password is not a dependency property and cannot be bound. The stored
            // value is therefore copied in here and read back in BtnOk_Click.
            txtProxyPassword.Password = Settings.ProxyPassword;

            // Each time the window becomes visible again after Hide, a DMS status check runs.
            IsVisibleChanged += SettingsWindow_IsVisibleChanged;

            // The initial update check starts only when updates are enabled in the loaded
            // settings.
            if (Settings.UpdateActive.Value) updateService.TriggerInitialUpdate();

            // Both delete commands keep this window and remove from whichever collection its
            // property holds at the time of the call.
            DeleteFromPlaceholders = new DeleteFromPlaceholdersCommand(this);
            DeleteFromPlaceholdersSignature = new DeleteFromPlaceholdersSignatureCommand(this);
        }

        #region UI-Properties
        /// <summary>
        /// Exceptions are logged and not rethrown, so they do not reach the service that raised
        /// OnUpdatedFinished.
        /// </summary>
        private void ResponsibilityService_OnUpdatedFinished()
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    // Invoke is synchronous: the calling thread waits until the UI-thread call
                    // returns, and the return below ends the off-thread pass.
                    Dispatcher.Invoke(() =>
                    {
                        ResponsibilityService_OnUpdatedFinished();
                    });
                    return;
                }

                log.Debug("Updating responsibilities");

                if (ResponsibilityService.Responsibilities == null || ResponsibilityService.Responsibilities.Count == 0)
                {
                    log.Debug("nothing to do");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        public UpdateService UpdateService
        {
            get => (UpdateService)GetValue(UpdateServiceProperty);
            set => SetValue(UpdateServiceProperty, value);
        }

        public LoginService LoginService
        {
            get => (LoginService)GetValue(LoginServiceProperty);
            set => SetValue(LoginServiceProperty, value);
        }

        public LicenseService LicenseService
        {
            get => (LicenseService)GetValue(LicenseServiceProperty);
            set => SetValue(LicenseServiceProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        /// <summary>
        /// Only assignments through this CLR setter refill Placeholders; SetValue or a binding that
        /// writes SettingsServiceProperty skips the refill. A null value throws because
        /// value.Settings is read. Keyword strings are added to a WpfBindingStringWrapper
        /// collection, so that type must convert implicitly from string.
        /// </summary>
        public SettingsService SettingsService
        {
            get => (SettingsService)GetValue(SettingsServiceProperty);
            set
            {
                SetValue(SettingsServiceProperty, value);
                Placeholders.Clear();
                foreach (var placeholder in value.Settings.PlaceholderKeywords)
                    Placeholders.Add(placeholder);
            }
        }

        /// <summary>
        /// Compares the expiry constant with local time. It is a plain property without change
        /// notification, so a binding keeps the value it read first.
        /// </summary>
        public bool ShowLinkToLorreTix2_0Demo
        {
            get { return Constants.FP_SIGN_2_DEMO_LINK_EXPIRY > DateTime.Now; }
        }

        public SettingsModel Settings
        {
            get => (SettingsModel)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public string NewPlaceholderText
        {
            get => (string)GetValue(NewPlaceholderTextProperty);
            set => SetValue(NewPlaceholderTextProperty, value);
        }

        public string NewPlaceholderSignatureText
        {
            get => (string)GetValue(NewPlaceholderSignatureTextProperty);
            set => SetValue(NewPlaceholderSignatureTextProperty, value);
        }

        public ICommand DeleteFromPlaceholders { get; set; }
        /// <summary>
        /// Replaced by a sorted copy in BtnAddCoordinates_Click, so a reference kept to an earlier
        /// collection no longer reflects the list shown.
        /// </summary>
        public ObservableCollection<WpfBindingStringWrapper> Placeholders
        {
            get => (ObservableCollection<WpfBindingStringWrapper>)GetValue(PlaceholdersProperty);
            set => SetValue(PlaceholdersProperty, value);
        }

        public ICommand DeleteFromPlaceholdersSignature { get; set; }
        public ObservableCollection<WpfBindingStringWrapper> PlaceholdersSignature
        {
            get => (ObservableCollection<WpfBindingStringWrapper>)GetValue(PlaceholdersSignatureProperty);
            set => SetValue(PlaceholdersSignatureProperty, value);
        }

        public AgentServiceInformation AgentServiceInformation
        {
            get => (AgentServiceInformation)GetValue(AgentServiceInformationProperty);
            set => SetValue(AgentServiceInformationProperty, value);
        }

        public DmsInformation DmsInformation
        {
            get => (DmsInformation)GetValue(DmsInformationProperty);
            set => SetValue(DmsInformationProperty, value);
        }

        public bool HasValidationErrors
        {
            get => (bool)GetValue(HasValidationErrorsProperty);
            set => SetValue(HasValidationErrorsProperty, value);
        }
        #endregion
        #region Events
        /// <summary>
        /// Only the change to visible starts a check, not hiding. The returned task is not awaited,
        /// so the handler returns at once.
        /// </summary>
        private void SettingsWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == UIElement.IsVisibleProperty && e.NewValue is bool && (bool)e.NewValue) UpdateTorderelStatus();
        }

        /// <summary>
        /// Escape closes the window, while the Cancel button only hides it.
        /// </summary>
        private void SettingsWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        /// <summary>
        /// Placeholders are written back first on both paths, so the export window also sees them.
        /// Texts are taken, blank or whitespace entries dropped and duplicates removed with
        /// case-sensitive comparison. For example, "a", " ", "a", "A" gives "a" and "A".
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Settings.PlaceholderKeywords = new ObservableCollection<string>(Placeholders
                .Select(ph => ph.Text)
                .Where(ph => !string.IsNullOrWhiteSpace(ph))
                .Distinct());

            // With either Ctrl key held, the export window opens for the current Settings. On this
            // path the proxy password is not copied back, and nothing is saved or closed.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                var exportWindow = new RegistryExportWindow(Settings) { Owner = this };
                exportWindow.ShowDialog();   
            }
            else
            {
                // The proxy password is saved as typed; leading or trailing spaces are part of it.
                Settings.ProxyPassword = txtProxyPassword.Password;
                // DialogResult can only be set on a window opened with ShowDialog; otherwise WPF
                // throws InvalidOperationException.
                SettingsService.SaveSettings();
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Raised after the credentials are deleted and before the window closes and the
        /// application shuts down.
        /// </summary>
        public event System.Action LorreTixLoggedOut;
        /// <summary>
        /// After confirmation the credentials are deleted, subscribers are notified, the window
        /// closes and the whole application shuts down; answering No changes nothing.
        /// </summary>
        private void BtnLogoutLorreTix_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Start Logout process");
            var result = System.Windows.MessageBox.Show(Properties.Resources.MsgBoxQuestionBeforeLogoutContent, Properties.Resources.MsgBoxQuestionBeforeLogoutTitle, System.Windows.MessageBoxButton.YesNo);
            if (result == System.Windows.MessageBoxResult.Yes || result == System.Windows.MessageBoxResult.OK)
            {
                log.Info("Invoke logout process");                
                LoginService.LogoutAndDeleteCredentials();
                LorreTixLoggedOut?.Invoke();
                Close();               
              System.Windows.Application.Current.Shutdown();
            }

        }

        /// <summary>
        /// Handled set to true blocks the input, so text that contains any non-digit is rejected.
        /// IsTextNonNumeric returns true for text that contains a non-digit.
        /// </summary>
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextNonNumeric(e.Text);
        }

        /// <summary>
        /// Matches any character outside ASCII 0-9. For example, "12" gives false, "1a" or "-"
        /// gives true, and an empty string gives false. The regex is built anew on each call.
        /// </summary>
        private static bool IsTextNonNumeric(string str)
        {
            var reg = new System.Text.RegularExpressions.Regex("[^0-9]");
            return reg.IsMatch(str);
        }

        private void BtnShowLatestLog_Click(object sender, RoutedEventArgs e)
        {
            // Passing a file path to explorer.exe opens the latest log file with its associated
            // program; it is quoted so paths containing spaces reach explorer as one argument.
            Process.Start("explorer.exe", "\"" + LogHelper.GetLoggerFile() + "\"");
        }

        /// <summary>
        /// Opens the log directory in Explorer, quoted like the log file path.
        /// </summary>
        private void BtnShowLogDir_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", "\"" + Constants.LOG_DIR + "\"");
        }

        /// <summary>
        /// Runs the same DMS check as making the window visible; its task is not awaited.
        /// </summary>
        private void BtnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            UpdateTorderelStatus();
        }

        /// <summary>
        /// Runs the agent service check with the busy indicator and the minimum duration; its task
        /// is not awaited.
        /// </summary>
        private void BtnTestAgentSvcConnection_Click(object sender, RoutedEventArgs e)
        {
            UpdateAgentServiceInformation();
        }

        /// <summary>
        /// The typed text is added even when empty, because blank entries are only dropped at OK. A
        /// sorted copy then replaces the collection, using the current culture's string order. For
        /// example, adding "b" to "a", "c" yields a new collection "a", "b", "c". The delete
        /// command reads parent.Placeholders on every call, so it works on the new collection.
        /// </summary>
        private void BtnAddCoordinates_Click(object sender, RoutedEventArgs e)
        {
            Placeholders.Add(NewPlaceholderText);
            Placeholders =
                new ObservableCollection<WpfBindingStringWrapper>(Placeholders.OrderBy(ph => ph.Text)); // force refresh
            NewPlaceholderText = "";
        }

        /// <summary>
        /// Signature counterpart of BtnAddCoordinates_Click, with the same add, sort, replace and
        /// reset steps.
        /// </summary>
        private void BtnAddCoordinateSignature_Click(object sender, RoutedEventArgs e)
        {
            PlaceholdersSignature.Add(NewPlaceholderSignatureText);
            PlaceholdersSignature =
                new ObservableCollection<WpfBindingStringWrapper>(
                    PlaceholdersSignature.OrderBy(ph => ph.Text)); // force refresh
            NewPlaceholderSignatureText = "";
        }

        /// <summary>
        /// Hides instead of closing, so this instance stays alive and can be shown again, which
        /// reruns the status check. Nothing is saved and DialogResult is not set.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// One wheel notch up has a Delta of 120 and lowers the offset by 120. Marking the event
        /// handled stops it from reaching other handlers, even when the sender is not a
        /// ScrollViewer and nothing scrolls.
        /// </summary>
        private void ScrollViewChild_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            scrollViewer?.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
        #endregion
        /// <summary>
        /// Minimum duration of an agent service check in milliseconds. For example, a check that
        /// finishes after 500 ms waits 1500 ms more; UpdateTorderelStatus does not use this value.
        /// </summary>
        private static readonly long MIN_UPDATE_DURATION = 2000;
        /// <summary>
        /// Runs the whole check inside Task.Run, and every dependency-property access goes through
        /// Dispatcher.Invoke, because those values may only be touched on the UI thread.
        /// skipBusyStatus leaves IsBusy unchanged, as Window_Loaded uses it.
        /// </summary>
        private async Task UpdateAgentServiceInformation(bool skipBusyStatus = false)
        {
            // Cleared before each check, even when no callback is set.
            CurrentContext.LastError = null;
            if (AgentServiceInformationCallback != null)
            {
                await Task.Run(() =>
                {
                    var stopWatch = Stopwatch.StartNew();
                    try
                    {
                        if (!skipBusyStatus)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                IsBusy = true;
                            });
                        }

                        // SettingsService is a dependency property, so it is read through the
                        // dispatcher, while its Settings is then passed to the callback on the
                        // worker thread.
                        var settings = Dispatcher.Invoke(() =>
                        {
                            return SettingsService;
                        });

                        // The callback runs off the UI thread, so a slow check does not freeze the
                        // window. If it throws, the finally block still resets IsBusy, and the
                        // awaited task carries the exception.
                        var infos = AgentServiceInformationCallback(settings.Settings);

                        Dispatcher.Invoke(() =>
                        {
                            AgentServiceInformation = infos;
                        });

                        // Task.Delay(...).Wait blocks the worker thread, not the UI thread. IsBusy
                        // stays true meanwhile, so the busy state lasts at least 2000 ms; if the
                        // callback throws, this delay is skipped.
                        stopWatch.Stop();
                        var duration = stopWatch.ElapsedMilliseconds;
                        if (duration < MIN_UPDATE_DURATION)
                        {
                            Task.Delay(TimeSpan.FromMilliseconds(MIN_UPDATE_DURATION - duration)).Wait();
                        }
                    }
                    finally
                    {
                        if (!skipBusyStatus)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                IsBusy = false;
                            });
                        }
                    }
                });
            }
            else
            {
                log.Warn("No AgentServiceInformationCallback found");
            }
        }

        /// <summary>
        /// Follows the same pattern as UpdateAgentServiceInformation, but always sets IsBusy and
        /// has no minimum duration.
        /// </summary>
        private async Task UpdateTorderelStatus()
        {
            CurrentContext.LastError = null;
            if (DmsInformationCallback != null)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        Dispatcher.Invoke(() =>
                        {
                            IsBusy = true;
                        });

                        var settings = Dispatcher.Invoke(() =>
                        {
                            return SettingsService;
                        });

                        var dmsInfo = DmsInformationCallback(settings.Settings);

                        Dispatcher.Invoke(() =>
                        {
                            DmsInformation = dmsInfo;
                        });
                    }
                    finally
                    {
                        Dispatcher.Invoke(() =>
                        {
                            IsBusy = false;
                        });
                    }
                });
            }
            else
            {
                log.Warn("No DmsInformationCallback found");
            }
        }

        /// <summary>
        /// Hands the link's URI unchanged to Process.Start.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Keeps the link's existing query parameters and sets category, overwriting any value of
        /// that name. For example, a link whose query is a=1 becomes
        /// a=1&amp;category=fpsignfordatev&amp;customerId=42 for tenant 42.
        /// </summary>
        private void HyperlinkServiceBooking_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var uriBuilder = new UriBuilder(e.Uri);
            var query = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);

            // add the category value
            query["category"] = "fpsignfordatev";

            // add customer id
            if (LoginService?.TenantId is { } id)
            {
                // Added only when LoginService exists and TenantId is not null; otherwise the link
                // carries no customerId.
                query["customerId"] = id.ToString();
            }
            // ToString on the parsed collection gives the URL-encoded query string.
            uriBuilder.Query = query.ToString();

            var link = uriBuilder.Uri.AbsoluteUri;
            log.Debug("Opening  " + link);
            Process.Start(link);
        }

        /// <summary>
        /// Selects the update tab and can be called from outside the window.
        /// </summary>
        public void SelectUpdateTab()
        {
            TabItem_Update.IsSelected = true;
        }

        /// <summary>
        /// Starts an update check on request, which, unlike TriggerInitialUpdate in the
        /// constructor, does not depend on Settings.UpdateActive.
        /// </summary>
        private void Btn_SearchUpdatesClick(object sender, RoutedEventArgs e)
        {
            UpdateService.TriggerUpdate();
        }

        /// <summary>
        /// Loads agent service information without the busy indicator and without awaiting, while
        /// the minimum duration still applies on the worker thread.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAgentServiceInformation(true);
        }

        /// <summary>
        /// Activates debug logging only after the user confirms with OK. The message says the
        /// feature is for support requests and ends after 10 minutes.
        /// </summary>
        private void BtnDebugLogs_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(this, "Aktivieren Sie dieses Feature nur, wenn Sie vom Support dazu aufgefordert werden.\r\nDie Ablaufverfolgung wird nach 10 Min automatisch beendet.", "Ablaufverfolgung aktivieren", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                log.Info("Debug logging activated");
                DebugLoggingActivator.Activate(null);
            }
        }

        /// <summary>
        /// Executable for any WpfBindingStringWrapper parameter; a null or differently typed
        /// parameter makes CanExecute false and Execute does nothing.
        /// </summary>
        public class DeleteFromPlaceholdersCommand : ICommand
        {
            protected readonly SettingsWindow parent;

            public DeleteFromPlaceholdersCommand(SettingsWindow parent)
            {
                this.parent = parent;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return parameter is WpfBindingStringWrapper;
            }

            /// <summary>
            /// Removes the first item equal to the parameter from the window's current
            /// Placeholders, which is looked up on each call.
            /// </summary>
            public void Execute(object parameter)
            {
                if (parameter is WpfBindingStringWrapper placeholder)
                    parent.Placeholders.Remove(placeholder);
            }
        }

        /// <summary>
        /// Same as DeleteFromPlaceholdersCommand, but removes from PlaceholdersSignature.
        /// </summary>
        public class DeleteFromPlaceholdersSignatureCommand : ICommand
        {
            protected readonly SettingsWindow parent;

            public DeleteFromPlaceholdersSignatureCommand(SettingsWindow parent)
            {
                this.parent = parent;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return parameter is WpfBindingStringWrapper;
            }

            public void Execute(object parameter)
            {
                if (parameter is WpfBindingStringWrapper placeholder)
                    parent.PlaceholdersSignature.Remove(placeholder);
            }
        }
    }
}
