/*
 * Runs the agent as a hidden window behind a tray icon. The constructor stops the application when
 * no settings exist. Otherwise it builds the update, database, login, connector and license
 * services, requires a working connection and the needed licenses, and starts the agent worker on
 * a background thread. A startup, login or licensing exception shows a message box and shuts down
 * before any tray icon exists. After a successful start it creates the tray icon, menu, blinking
 * animation, notifier and inter-process listener. From then on, worker events, tray clicks and
 * messages from other processes lead to notifications, windows, refreshes, shutdown or restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TorderelAgent.Remote.Client;
using TorderelAgentWorker;
using TorderelConnectorService;
using TorderelConnectorService.Torderel;
using TorderelConnectorService.Login;
using TorderelConnectorService.Update;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Events;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.CommonUI;
using DE.Zalritec.Torderel.CommonUI.Windows;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Configuration.Logging;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.Storage.Database;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Api;
using DE.Zalritec.Torderel.TelbeLia.Exceptions;
using PrivoLia.Tools;
using PrivoLia.Windows;
using License;
using log4net;
using Update;

namespace PrivoLia
{
    /// <summary>
    /// Interaktionslogik für AgentMainWindow.xaml
    /// </summary>
    public partial class AgentMainWindow
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AgentMainWindow));

        /// <summary>
        /// Normal tray icon. TrayIconUpdateTask swaps between this and the progress icon below
        /// while the worker is busy.
        /// </summary>
        private readonly Icon favIcon = Properties.Resources.FP_Logo;
        private readonly Icon favIconUpdating = Properties.Resources.FP_Logo_progress;

        private readonly LoginService loginService;
        private readonly LicenseService licenseService;
        private readonly ResponsibilityService responsibilityService;
        private readonly SettingsModel settings;
        private readonly SettingsService appSettings;
        private readonly DebugLoggingActivator debugLoggingActivator;
        private readonly System.Windows.Forms.NotifyIcon notifyIcon;
        private readonly UserNotifier notifier;
        private System.Windows.Forms.ContextMenuStrip contextMenu;

        private readonly TorderelAgentClient torderelAgentClient;
        private readonly AgentWorkerWrapper agentWorkerWrapper;

        /// <summary>
        /// Replaced with a new window each time ShowStatusAndErrorWindows runs; MainWindow_Closing
        /// closes whichever instances are still referenced.
        /// </summary>
        private StatusWindow statusWindow;
        private ErrorDisplayWindow errorDisplayWindow;
        private readonly UpdateService updateService;
        private readonly ReceivingInterProcessCommunicator comm;
        private readonly DBConnector db;
        private readonly DocumentDao documentDao;
        /// <summary>
        /// Set only when startup succeeds. As a background thread it does not keep the process
        /// alive once the application shuts down.
        /// </summary>
        private readonly Thread workerThread;

        public AgentMainWindow()
        {
            // Handed to the agent worker so it can ask the user to log in again. It shows the
            // login dialog modally and returns true unless the user cancelled. Being static, it
            // captures no window state.
            static bool LoginRefreshCallback(LoginService svc)
            {
                var lw = new LoginWindow(svc);
                lw.ShowDialog();
                return !lw.LoginModel.IsCanceled;
            }

            // Nothing below can be built without saved settings, so the constructor returns early
            // and every service field stays null.
            if (!SettingsService.Exists)
            {
                log.Info("Application not configured - closing");
                Application.Current.Shutdown();
                return;
            }

            debugLoggingActivator = new DebugLoggingActivator();

            appSettings = SettingsService.GetInstance();
            settings = appSettings.Settings;
            var lorreTixConnectionFactory = LorreTixConnectionFactoryV2.GetInstance(settings);

            // The ! means the stored flag must be set here; a null value would make .Value throw
            // InvalidOperationException.
            updateService = new UpdateService(new UpdateConnectionFactory(settings), settings)
            {
                Enabled = settings.AutomaticUpdateCheckEnabled!.Value
            };
            updateService.UpdateAvailableOnce += UpdateService_UpdateOnce;

            log.Info("Starting AgentMainWindow");
            db = new DBConnector(settings.DBPath);
            documentDao = new DocumentDao(db);


            InitializeComponent();

            Closing += MainWindow_Closing;
            // The window starts hidden; the user works through the tray icon and the windows it
            // opens.
            Hide();

            try
            {
                loginService = new LoginService(settings, new WindowsStoreCredentialProvider());
                var connFactory = new TorderelConnectionFactory(settings, new DefaultTorderelCredentialProvider(settings));
                var conn = new TorderelConnectorService.TorderelConnector(connFactory, DomainsService.OfflineDomainsService);

                licenseService = new LicenseService(lorreTixConnectionFactory, Constants.LICENSE_SIG_PUB_KEYS)
                {
                    AuthenticationProvider = loginService
                };

                // A failed connection is a startup failure: it is shown and the agent shuts down.
                if (!conn.TryConnect())
                {
                    log.Warn("Connection to TORDEREL Connect failed");
                    throw new AgentStartupException("Connection to TORDEREL Connect failed");
                }

                // LoginRefreshCallback lets the worker ask for new credentials while it runs,
                // without referencing this window.
                var worker = new AgentWorker(settings, licenseService, conn, documentDao, loginService,
                    new AgentWorkerModeProvider(), LoginRefreshCallback);

                torderelAgentClient = new TorderelAgentClient(new TorderelAgentConnectionFactory(settings));

                var agentClient = new AgentServiceWorker(torderelAgentClient, loginService);

                responsibilityService = new ResponsibilityService(new ResponsibilityApi(connFactory));
                responsibilityService.UpdateAsync();

                // Polling starts and UpdateIfNecessary runs before the feature checks below read
                // licenseService.Features.
                licenseService.StartPolling();
                licenseService.UpdateIfNecessary();

                // The base feature is always required. The agent service feature is checked only
                // when AgentServiceEnabled is true, so with it off an unlicensed agent service
                // does not stop startup.
                if (!licenseService.Features.TorderelConnector.IsLicensed)
                {
                    log.Warn("TORDEREL Connector is not licensed");
                    throw new LorreTixLicensingException("TORDEREL Connector ist nicht lizenziert");
                }

                if (settings.AgentServiceEnabled && !licenseService.Features.AgentService.IsLicensed)
                {
                    log.Warn("TORDEREL Connector Agent Service is not licensed");
                    throw new LorreTixLicensingException("TORDEREL Connector Agent Service ist nicht lizenziert");
                }

                agentWorkerWrapper = new AgentWorkerWrapper(worker, agentClient, torderelAgentClient, documentDao, settings,
                    licenseService);
                // Both handlers are attached before PostInit and before the thread runs StartWork,
                // so they are in place for anything the worker raises from then on.
                agentWorkerWrapper.WorkError += AgentWorker_WorkError;
                agentWorkerWrapper.ProcessingFinished += DocumentProcessingFinished;
                agentWorkerWrapper.PostInit();
                workerThread = new Thread(agentWorkerWrapper.StartWork)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.BelowNormal
                };
                workerThread.Start();
            }
            catch (AgentStartupException ex)
            {
                // After Shutdown and return, notifyIcon, notifier and comm stay null;
                // AgentWorker_WorkError and MainWindow_Closing check notifyIcon for that reason.
                MessageBox.Show(ex.Message, "ZENLEVIO Sign TORDEREL Connector - Fehler", MessageBoxButton.OK);
                Application.Current.Shutdown();
                return;
            }
            catch (LorreTixLoginException ex)
            {
                // Shows fixed text instead of ex.Message and points the user to the license
                // administration.
                MessageBox.Show(
                    "Ihr Konto konnte nicht bei ZENLEVIO SIGN TORDEREL Connector angemeldet werden. Prüfen Sie btte Ihre Lizenzierung unter https://admin.portal.example.",
                    "ZENLEVIO Sign TORDEREL Connector - Lizenzierung", MessageBoxButton.OK);
                Application.Current.Shutdown();
                return;
            }
            catch (LorreTixLicensingException ex)
            {
                MessageBox.Show(ex.Message, "ZENLEVIO Sign TORDEREL Connector - Lizenzierung", MessageBoxButton.OK);
                Application.Current.Shutdown();
                return;
            }

            // Reached only after a successful start, so the tray icon exists only for a running
            // agent.
            notifyIcon = new System.Windows.Forms.NotifyIcon { Icon = favIcon, Visible = true };

            notifyIcon.BalloonTipClicked += NotifyIcon_BalloonTipClicked;
            InitializeNotifyIcon();
            // The returned task is discarded on purpose. The loop runs for the life of the
            // process, and its continuations resume on the constructor's synchronization context.
            _ = TrayIconUpdateTask();

            notifier = new UserNotifier(notifyIcon);

            comm = new ReceivingInterProcessCommunicator();
            comm.EventReceived += EventReceived;
            updateService.ClientIdentifier = DE.Zalritec.Torderel.CommonLib.Tools.GetIdentifier;
            updateService.Start();
        }

        private void AgentWorker_WorkError(string msg)
        {
            if (notifyIcon == null)
            {
                log.Warn(msg);
                return;
            }

            // An empty or null message falls back to a generic text saying the documents could not
            // be updated.
            if (string.IsNullOrEmpty(msg))
            {
                notifier.Warn("Fehler", "Die Dokumente konnten nicht aktualisiert werden", null);
            }
            else
            {
                notifier.Warn("Fehler", msg, null);
            }
        }

        private void DocumentProcessingFinished(Event evt)
        {
            // The title names the client only when one is set. Both variants pass "dms:" plus the
            // document id, the same form NavigateDmsDocumentCommand opens.
            if (string.IsNullOrEmpty(evt.ClientName))
            {
                notifier.Info($"Verarbeitung des Dokuments {evt.DocumentName} abgeschlossen",
                    "Die Dokumente wurden zurück in das TORDEREL DMS importiert",
                    $"dms:{evt.TorderelDocumentId}");
            }
            else
            {
                notifier.Info($"Verarbeitung des Dokuments {evt.DocumentName} für {evt.ClientName} abgeschlossen",
                    "Die Dokumente wurden zurück in das TORDEREL DMS importiert",
                    $"dms:{evt.TorderelDocumentId}");
            }
        }

        private void UpdateService_UpdateOnce(List<UpdateFragment> updates, UpdateFragment latestUpdate)
        {
            notifier.Info("Eine neue Version steht zur Verfügung", "Öffnen Sie die Konfiguration, um das Update herunterzuladen.", "fp-sign-agent:update-list", true);
        }

        private async Task TrayIconUpdateTask()
        {
            // Each pass waits 700 ms, then, while the worker reports Working, shows the progress
            // icon for 700 ms and restores the normal one. The icon therefore blinks on a cycle of
            // about 1.4 s and stays normal when the worker is idle.
            while (true)
            {
                await Task.Delay(700);
                if (agentWorkerWrapper?.Working ?? false)
                {
                    notifyIcon!.Icon = favIconUpdating;
                    await Task.Delay(700);
                    notifyIcon!.Icon = favIcon;
                }
            }
        }

        private void EventReceived(string[] msg)
        {
            log.Debug("event Received: \r\n\r\n" + string.Join("\r\n", msg));
            // msg holds the arguments that another process sends through the inter-process
            // communicator. They are parsed like a command line, and the mode picks the action.
            var parser = new AgentCommandlineParser(msg);
            if (parser.Mode == AgentCommandlineParser.AgentCommandlineMode.UPDATE)
            {
                notifier.Info("Aktualisierung", "Die Dokumente werden aktualisiert");
                // Calls the worker wrapper directly, after the notification, without going through
                // the dispatcher.
                agentWorkerWrapper.Update(parser.WorkflowId, parser.TokenId);
            }
            else if (parser.Mode == AgentCommandlineParser.AgentCommandlineMode.CONFIGURATION)
            {
                // Dispatcher.Invoke is synchronous, so the receiving thread waits until the modal
                // settings dialog is closed.
                Dispatcher.Invoke(() => { ShowSettings(); });
            }
            else if (parser.Mode == AgentCommandlineParser.AgentCommandlineMode.SHOW_UPDATE_DIALOG)
            {
                Dispatcher.Invoke(() => { ShowSettings(true); });
            }
            else if (parser.Mode == AgentCommandlineParser.AgentCommandlineMode.SHUTDOWN)
            {
                Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            }
            else if (parser.Mode == AgentCommandlineParser.AgentCommandlineMode.RESTART)
            {
                Dispatcher.Invoke(() =>
                {
                    // Shutdown is requested first, then Restart launches a new instance of the
                    // executable.
                    Application.Current.Shutdown();
                    System.Windows.Forms.Application.Restart();
                });
            }
        }

        /// <summary>
        /// Opens the settings modally, with optional jump to the update tab. When the dialog
        /// returns true, a "/restart" message is sent to "Agent" instead of restarting here.
        /// </summary>
        public void ShowSettings(bool selectUpdate = false)
        {
            var settingsWindow = new SettingsWindow(appSettings, loginService, updateService, licenseService, responsibilityService)
            {
                DmsInformationCallback = TorderelConnectionChecker.GetDmsInformation,
                AgentServiceInformationCallback = new AgentServiceConnectionChecker(torderelAgentClient).GetAgentServiceInformation
            };
            if (selectUpdate)
            {
                settingsWindow.SelectUpdateTab();
            }
            var ret = settingsWindow.ShowDialog();
            // ShowDialog returns bool?, and null or false means cancelled: the settings were not
            // accepted and no restart is requested.
            if (ret.HasValue && ret.Value)
            {
                log.Info("Configuration changed - restarting application");
                InterProcessCommunicator.Send("Agent", "/restart");
            }
        }

        private void ShowStatusAndErrorWindows()
        {
            // A visible old status window is closed; a hidden one is simply dropped. In both cases
            // a new window is built with the current username and services.
            if (statusWindow != null)
            {
                if (statusWindow.IsVisible)
                {
                    statusWindow.Close();
                    statusWindow = null;
                }
            }

            statusWindow = new StatusWindow(agentWorkerWrapper, settings, documentDao, loginService.Username,
                torderelAgentClient, licenseService);
            statusWindow.Show();
            // An error window opens only when a last error is recorded and no error window is
            // visible, so repeated clicks do not stack several copies.
            if (!string.IsNullOrEmpty(CurrentContext.LastError))
            {
                if (errorDisplayWindow == null || errorDisplayWindow.IsVisible == false)
                {
                    errorDisplayWindow = new ErrorDisplayWindow(CurrentContext.LastError, CurrentContext.ErrorContext);
                    errorDisplayWindow.Topmost = true;
                    errorDisplayWindow.Show();
                }
            }
        }

        private void ShowInfo()
        {
            // Shows this main window itself, which otherwise stays hidden.
            Show();
        }

        private void InitializeNotifyIcon()
        {
            // WinForms passes plain EventArgs, so the cast is needed to read the button. Only a
            // left double-click opens the status windows.
            notifyIcon.DoubleClick += (sender, args) =>
            {
                if (args is System.Windows.Forms.MouseEventArgs mouseArgs)
                {
                    if (mouseArgs.Button == System.Windows.Forms.MouseButtons.Left)
                    {
                        ShowStatusAndErrorWindows();
                    }
                }
            };

            contextMenu = new System.Windows.Forms.ContextMenuStrip();

            var closeItem = new System.Windows.Forms.ToolStripMenuItem { Text = "Beenden" };
            closeItem.Click += CloseItem_Click;

            var showItem = new System.Windows.Forms.ToolStripMenuItem { Text = "Info" };
            showItem.Click += ShowInfo_Click;

            var settingsItem = new System.Windows.Forms.ToolStripMenuItem { Text = "Einstellungen" };
            settingsItem.Click += SettingsItem_Click;

            var updateItem = new System.Windows.Forms.ToolStripMenuItem { Text = "Update der ZENLEVIO Sign Vorgänge" };
            updateItem.Click += UpdateItem_Click;

            var statusItem = new System.Windows.Forms.ToolStripMenuItem { Text = "Status der Vorgänge anzeigen" };
            statusItem.Click += StatusItem_Click;

            // Menu order: status, update, separator, settings, info, separator, exit.
            contextMenu.Items.Add(statusItem);
            contextMenu.Items.Add(updateItem);
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(settingsItem);
            contextMenu.Items.Add(showItem);
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(closeItem);

            notifyIcon.ContextMenuStrip = contextMenu;
        }

        private void SettingsItem_Click(object sender, EventArgs e)
        {
            ShowSettings();
        }

        private void ShowInfo_Click(object sender, EventArgs e)
        {
            ShowInfo();
        }

        private void CloseItem_Click(object sender, EventArgs e)
        {
            // Closing this window raises Closing, and MainWindow_Closing shuts down the whole
            // application.
            Close();
        }

        private void UpdateItem_Click(object sender, EventArgs e)
        {
            agentWorkerWrapper.TriggerUpdate();
        }

        private void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            ShowStatusAndErrorWindows();
        }

        private void StatusItem_Click(object sender, EventArgs e)
        {
            ShowStatusAndErrorWindows();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, so the agent keeps running in the tray.
            Hide();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // notifyIcon is null when startup failed. Hiding it first removes the icon from the
            // tray before shutdown.
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
            }
            statusWindow?.Close();
            errorDisplayWindow?.Close();
            Application.Current.Shutdown();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Minimizing hides the window to the tray instead of leaving it on the taskbar; the
            // base handler still runs afterwards.
            if (WindowState == WindowState.Minimized)
            {
                Hide();
            }

            base.OnStateChanged(e);
        }
    }
}
