using System;
using System.Windows;
using License;
using Update;
using Converter;
using TorderelAgent.Remote.Client;
using TorderelAgent.Remote.Responses;
using TorderelConnectorService;
using TorderelConnectorService.Torderel;
using TorderelConnectorService.Extensions;
using TorderelConnectorService.Login;
using TorderelConnectorService.Model;
using TorderelConnectorService.Update;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Models.Status;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.CommonUI.Properties;
using DE.Zalritec.Torderel.CommonUI.Windows;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Configuration.Logging;
using DE.Zalritec.Torderel.ConnectorUI;
using DE.Zalritec.Torderel.ConnectorUI.Model;
using DE.Zalritec.Torderel.ConnectorUI.Tools;
using DE.Zalritec.Torderel.Converter;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Api;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.Storage.Database;
using log4net;
using MessageBox = System.Windows.MessageBox;

namespace TorderelConnectorUI
{
    /// <summary>
    /// Holds every service the connector builds at startup. Each Init extension method fills in
    /// some members and returns the same instance, so the calls can be chained; a member is null
    /// until its Init method has run.
    /// </summary>
    internal class ServiceData
    {
        public App Instance { get; set; }
        public ProcessingState State { get; set; } = ProcessingState.Instance;
        public LoginService LoginService { get; internal set; }
        public LicenseService LicenseService { get; internal set; }
        public UpdateService UpdateService { get; internal set; }
        public DomainsService DomainsService { get; internal set; }
        public ResponsibilityService ResponsibilityService { get; internal set; }
        public Window MainWindow { get; set; }
        public object Enumerations { get; private set; }
        public SettingsService SettingsService { get; private set; }
        /// <summary>
        /// This is null when SettingsService is null. The Init methods that read Settings
        /// dereference it directly and rely on the constructor having set the service.
        /// </summary>
        public SettingsModel Settings => SettingsService?.Settings;
        public CommandlineParser CommandlineParser { get; internal set; }
        public DocumentDao DocumentDao { get; internal set; }
        public TorderelAgentClient TorderelAgentClient { get; internal set; }

        public TorderelConnectorService.TorderelConnector TorderelConnector { get; internal set; }
        public TorderelConnectionFactory TorderelConnectionFactory { get; internal set; }
        public TorderelDataExtractor TorderelDataExtractor { get; internal set; }
        public BaseConverter[] DocumentConverters { get; internal set; }
        public LorreTixService LorreTixService { get; internal set; }
        public LorreTixDocFolderService LorreTixDocFolderService { get; internal set; }

        public DateTime ProcessTimer { get; set; }
        public WorkflowData WorkflowData { get; set; }
        public DebugLoggingActivator DebugLoggingActivator { get; set; }

        public ServiceData()
        {
            // This is taken before the settings are loaded, so the "TimeSpan" logged in
            // CreateServiceHost includes the cost of loading settings.
            ProcessTimer = DateTime.Now;
            // Registry values are preloaded before GetInstance is called, so that the settings
            // instance is built with them.
            SettingsService.PreloadRegistryValues();
            SettingsService = SettingsService.GetInstance();
        }
    }

    public static class AppStartup
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AppStartup));

        internal static ServiceData CreateServiceHost()
        {
            var res = new ServiceData();
            log.Info(string.Format("App started.... Version: {0}, TimeSpan: {1}ms", Version, (DateTime.Now - res.ProcessTimer).TotalMilliseconds));
            return res;
        }

        internal static ServiceData InitDebugLoggingActivator(this ServiceData srvData)
        {
            srvData.DebugLoggingActivator = new DebugLoggingActivator();

            return srvData;
        }

        internal static ServiceData InitLorreTixService(this ServiceData srvData)
        {
            var conf = srvData.Settings;
            var lorreTixConnectionFactory = LorreTixConnectionFactoryV2.GetInstance(conf);
            var loginService = new LoginService(conf, lorreTixConnectionFactory, new WindowsStoreCredentialProvider());
            srvData.LoginService = loginService;
            srvData.LorreTixService = new LorreTixService(loginService);
            srvData.LorreTixDocFolderService = new LorreTixDocFolderService(loginService);

            return srvData;
        }

        internal static ServiceData InitLicenseService(this ServiceData srvData)
        {
            var conf = srvData.Settings;
            var lorreTixConnectionFactory = LorreTixConnectionFactoryV2.GetInstance(conf);
            srvData.LicenseService = new LicenseService(lorreTixConnectionFactory, Constants.LICENSE_SIG_PUB_KEYS);
            // Polling starts first, then UpdateIfNecessary runs synchronously so that Features is
            // current before it is checked below. A missing license is only logged and does not
            // stop startup.
            srvData.LicenseService.StartPolling();
            srvData.LicenseService.UpdateIfNecessary();
            if (!srvData.LicenseService.Features.TorderelConnector.IsLicensed)
                log.Error("Application is not licensed");

            return srvData;
        }

        internal static ServiceData InitUpdateService(this ServiceData srvData)
        {
            var conf = srvData.Settings;
            var updateConnectionFactory = new UpdateConnectionFactory(conf);
            srvData.UpdateService = new UpdateService(updateConnectionFactory, conf);
            // This assigns a method group, so the identifier is computed whenever the update
            // service asks for it rather than once here.
            srvData.UpdateService.ClientIdentifier = Tools.GetIdentifier;
            srvData.UpdateService.Enabled = true;
            srvData.UpdateService.Start();
            return srvData;
        }

        internal static ServiceData InitResponsibilityService(this ServiceData srvData)
        {
            // TorderelConnectionFactory must already be set, so InitTorderelConnectionFactory has to run
            // first.
            var api = new ResponsibilityApi(srvData.TorderelConnectionFactory);
            srvData.ResponsibilityService = new ResponsibilityService(api);
            // This is started without awaiting it, so responsibility data may still be loading
            // when later steps or the settings dialog use the service.
            srvData.ResponsibilityService.UpdateAsync();
            
            return srvData;
        }

        internal static ServiceData InitDocumentDao(this ServiceData srvData)
        {
            // This needs Settings.DBPath, so the settings must be loaded before this runs.
            var dbConnector = new DBConnector(srvData.Settings.DBPath);
            srvData.DocumentDao = new DocumentDao(dbConnector);
            return srvData;
        }

        internal static ServiceData InitCommandLineParser(this ServiceData srvData)
        {
#if DEBUG
            // A debug build started without arguments lets the developer pick the mode and file.
            srvData.CommandlineParser = System.Environment.GetCommandLineArgs().Length < 2 ? new CommandlineParser(AppDebug.Environment()) : new CommandlineParser();
#else
            srvData.CommandlineParser = new CommandlineParser();
#endif
            // An invalid call is shown to the user and then thrown, which aborts the rest of the
            // startup chain.
            if (!srvData.CommandlineParser.IsValid)
            {
                MessageBox.Show("Ungültiger Aufruf: " + srvData.CommandlineParser.Message, Resources.MsgBoxErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                throw new Exception("CommandLineParser - Ungültiger Aufruf: " + srvData.CommandlineParser.Message);
            }
            return srvData;
        }

        internal static ServiceData AuthenticateUser(this ServiceData srvData)
        {
            var loginResult = srvData.LoginService.TryLogin();
            // The login dialog is shown only when the silent login with stored credentials fails.
            // Invalid credentials are deleted so they are not tried again next time.
            if (!loginResult.LoginSuccess)
            {
                if (loginResult.InvalidCredentials)
                {
                    log.Info("Removing invalid credentials");
                    srvData.LoginService.LogoutAndDeleteCredentials();
                }
                else
                {
                    srvData.LoginService.Logout();
                }

                string message = "Login fehlgeschlagen";
                if (!string.IsNullOrEmpty(loginResult.Message))
                {
                    message = "Login fehlgeschlagen: " + loginResult.Message;
                }

                // With no saved credentials the failure message is suppressed, so a first-time
                // user sees an empty login form rather than an error.
                if (!srvData.LoginService.HasSavedCredentials)
                    message = null;

                var window = new LoginWindow(srvData.LoginService, message);
                window.LoginModel.OpenSettingsDialogCallback += ShowConfiguration;
                window.ShowDialog();

                // loginResult is reassigned here but not read afterwards; the outcome is decided
                // from LoginService.IsLoginSuccessful below.
                loginResult = window.LoginModel.LoginResult;
            }

            // If the user closes the dialog without logging in, the process ends here.
            // Environment.Exit(0) terminates it even if the WPF shutdown calls before it do not
            // end the process.
            if (!srvData.LoginService.IsLoginSuccessful)
            {
                log.Info("Login canceled");
                System.Windows.Application.Current.Shutdown();
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Application.Current.Shutdown);
                Environment.Exit(0);
                return srvData;
            }

            return srvData;
        }

        internal static ServiceData ShowConfigDialogIfRequired(this ServiceData srvData)
        {
            // With no stored configuration, the settings dialog is opened and startup stops with
            // SoftExitException. The message box is skipped when the call already asked for
            // configuration mode.
            if (!SettingsService.Exists)
            {
                log.Info("Application not configured");
                if (srvData.CommandlineParser.Mode != CommandlineParser.CommandlineMode.CONFIGURATION)
                {
                    MessageBox.Show("Bitte konfigurieren Sie die Anwendung");
                }
                log.Info("Starting configuration dialog");
                ShowConfiguration();
                throw new SoftExitException();
            }

            // Configuration mode always ends the process after the dialog, even when settings
            // already exist.
            if (srvData.CommandlineParser.Mode == CommandlineParser.CommandlineMode.CONFIGURATION)
            {
                log.Info("Starting configuration dialog");
                ShowConfiguration();
                throw new SoftExitException();
            }

            return srvData;
        }

        internal static ServiceData CheckDefaultBrowser(this ServiceData srvData)
        {
            if (Tools.IsStandardBrowserIE())
            {
                log.Warn("Standard Browser seems to be IE");

                if (System.Windows.MessageBox.Show(
                        "Der von Ihnen eingerichtete Standardbrowser Internet Explorer wird von FP Sign nicht unterstützt.\r\n\r\nBitte installieren Sie einen aktuellen Browser.\r\n\r\n" +
                        "Möchten Sie den Vorgang dennoch fortsetzen?", "Nicht unterstützter Browser", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    // Answering "No" aborts startup through this exception. Answering "Yes"
                    // continues with only a warning in the log.
                    throw new Exception("User canceled because of an unsupported browser");
                }

                log.Warn("User decided to continue with an unsupported browser");
            }

            return srvData;
        }

        internal static ServiceData InitTorderelConnector(this ServiceData srvData)
        {
            // TorderelConnectionFactory and DomainsService must both be initialized before this
            // method runs.
            srvData.TorderelConnector = new TorderelConnectorService.TorderelConnector(srvData.TorderelConnectionFactory, srvData.DomainsService);
            srvData.TorderelDataExtractor = new TorderelDataExtractor(srvData.TorderelConnector, srvData.Settings);
            return srvData;
        }

        internal static ServiceData InitTorderelConnectionFactory(this ServiceData srvData)
        {
            var provider = new DefaultTorderelCredentialProvider(srvData.Settings);
            srvData.TorderelConnectionFactory = new TorderelConnectionFactory(srvData.Settings, provider);
            return srvData;
        }

        internal static ServiceData InitTorderelAgentClient(this ServiceData srvData)
        {
            var factory = new TorderelAgentConnectionFactory(srvData.Settings);
            srvData.TorderelAgentClient = new TorderelAgentClient(factory);
            return srvData;
        }

        internal static ServiceData InitDomainsService(this ServiceData srvData)
        {
            // This depends on TorderelConnectionFactory, so InitTorderelConnectionFactory must come
            // first.
            srvData.DomainsService = new DomainsService(srvData.TorderelConnectionFactory);
            return srvData;
        }

        internal static ServiceData InitDocumentConverters(this ServiceData srvData)
        {
            srvData.DocumentConverters = new BaseConverter[]
            {
                new DocToPdfConverter(),
                new TiffToPdfConverter(),
            };

            // The converter licenses are loaded once at startup, after the converter instances are
            // created.
            BaseConverter.LoadPdfLicense();
            BaseConverter.LoadWordLicene();

            return srvData;
        }

        internal static ServiceData InitWorkflowData(this ServiceData srvData)
        {
            // LoginService must have a logged-in user here, so this runs after AuthenticateUser.
            srvData.WorkflowData = new WorkflowData(srvData.LoginService.Username);
            var settings = srvData.Settings;
            var ws = srvData.WorkflowData.WorkflowSettings;
            // The stored setting is negated: "don't send via mail" becomes
            // SendSignedDocumentToAllParticipants = false. Each .Value call assumes the setting
            // has a value.
            ws.SendSignedDocumentToAllParticipants = !settings.LorreTixDontSendDocumentsViaMail.Value;
            ws.IsDelegable = settings.LorreTixAllowDelegation.Value;
            ws.NotifyAll = settings.LorreTixNotifyAll.Value;
            ws.AddWorkflowTagForDocId = settings.AddWorkflowTagForDocId.Value;
            ws.AddWorkflowTagForClient = settings.AddWorkflowTagForClient.Value;
            ws.MetadataEmbedRule = settings.SignatureMetadataEmbedMode.Value.ConvertToRule();
            return srvData;
        }

        private static string Version => typeof(App).Assembly.GetName().Version.ToString();

        private static void SettingWindow_LorreTixLoggedOut()
        {
            // This asks the running Connector process to shut down after the sign-service logout
            // in the settings window.
            InterProcessCommunicator.Send("Connector", "/shutdown");
        }

        private static void ShowConfiguration()
        {
            try
            {
                // This reads the static App.ServiceData instead of taking a parameter, because it
                // is also used as a callback from the login window.
                var serv = App.ServiceData;
                var window = new SettingsWindow(serv.SettingsService, serv.LoginService, serv.UpdateService, serv.LicenseService, serv.ResponsibilityService);
                window.LorreTixLoggedOut += SettingWindow_LorreTixLoggedOut;

                window.DmsInformationCallback = TorderelConnectionChecker.GetDmsInformation;

                window.AgentServiceInformationCallback = (SettingsModel model) =>
                {
                    var connectionChecker = new AgentServiceConnectionChecker(serv.TorderelAgentClient);
                    return connectionChecker.GetAgentServiceInformation(model);
                };

                var result = window.ShowDialog();
                // ShowDialog returns bool?, so only an explicit true (settings saved) triggers the
                // restart. Cancel or close leaves the agent running.
                if (result.HasValue && result.Value)
                {
                    log.Info("Configuration changed - restarting agent");
                    InterProcessCommunicator.Send("Connector", "/restart");
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so opening the dialog never
                // breaks the caller's flow.
                log.Warn("Error opening settings dialog: " + ex.Message, ex);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

    }
}
