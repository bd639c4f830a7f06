/*
 * Holds the application's SettingsModel as a lazily created singleton. It is built from a JSON
 * file in the roaming profile, proxy credentials from the Windows Credential Manager, and registry
 * presets. Reading runs in a fixed order: file, credentials, registry overwrite, defaults, then a
 * migration step; when no file exists, only registry presets and defaults are applied.
 * SaveSettings writes the JSON file back and keeps the proxy credential entry in step with the
 * current username and password. PreloadRegistryValues uses this to create the file from registry
 * presets on first start.
 */
using AdysTech.CredentialManager;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Settings;
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DE.Zalritec.Torderel.Configuration
{
    public class SettingsService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingsService));
        private static SettingsService instance;

        public SettingsModel Settings { get; private set; }

        private SettingsService()
        {
        }

        /// <summary>
        /// The first call also reads all settings through ReadSettings.
        /// </summary>
        public static SettingsService GetInstance()
        {
            if (instance == null)
            {
                instance = new SettingsService();
                instance.ReadSettings();
            }
            return instance;
        }

        public static bool Exists => File.Exists(PathNames.LocalRoamingSettingsFileName);

        /// <summary>
        /// Creates the settings file from registry presets when none exists yet and the registry
        /// provides host, port and protocol; otherwise it returns without writing.
        /// </summary>
        public static void PreloadRegistryValues()
        {
            log.Debug("InitFromRegistry");
            if (Exists)
            {
                log.Debug("Configuration already exists - nothing to do");
                return;
            }

            var config = new RegistryConfiguration().Load();

            if (config == null || string.IsNullOrEmpty(config.TorderelConnectHost))
            {
                log.Info("no registry configuration found");
                return;
            }

            if (string.IsNullOrEmpty(config.TorderelConnectHost)
             || string.IsNullOrEmpty(config.TorderelConnectPort)
             || string.IsNullOrEmpty(config.TorderelConnectProtocol))
            {
                log.Warn("Registry settings are incomplete - configuration will not be loaded!");
                return;
            }

            log.Info("Loading pre-defined settings from the registry");
            // With no file present, GetInstance builds Settings from registry presets and
            // defaults, and SaveSettings then writes them to the file. An instance that already
            // exists is saved as it is.
            GetInstance().SaveSettings();
        }

        private void ReadSettings(bool loadSettingsFile = true)
        {
            // Registry presets are loaded in every case. reg is the registry SettingsModel,
            // applied on top of the file values before defaults fill the rest.
            var reg = new RegistryConfiguration().Load();
            if (!File.Exists(PathNames.LocalRoamingSettingsFileName))
            {
                Settings = new SettingsModel();
                reg.OverwriteWithPreconfiguredSettings(Settings);
                Settings.SetDefaultValues();
                return;
            }
            try
            {
                // With loadSettingsFile false an empty model is used, so only credentials,
                // registry presets and defaults end up in Settings.
                if (loadSettingsFile)
                {
                    var json = File.ReadAllText(PathNames.LocalRoamingSettingsFileName, Encoding.UTF8);
                    Settings = JsonConvert.DeserializeObject<SettingsModel>(json);
                }
                else
                {
                    Settings = new SettingsModel();
                }

                CredentialManager.GetCredentials("FP Sign Torderel Connector");
                // Proxy credentials are kept in the Credential Manager under their own target
                // name. When found, they replace the username and password read from the file.
                var proxyCredentials = CredentialManager.GetCredentials("FP Sign Torderel Connector - Proxy");
                if (proxyCredentials != null)
                {
                    Settings.ProxyUsername = proxyCredentials?.UserName;
                    Settings.ProxyPassword = proxyCredentials?.Password;
                }

                // Registry presets overwrite file values first, then SetDefaultValues runs, then
                // the migration in PostProcessLoadedValues.
                reg.OverwriteWithPreconfiguredSettings(Settings);
                Settings.SetDefaultValues();
                PostProcessLoadedValues();
            }
            catch (Exception e)
            {
                // Failures are only logged. Settings keeps whatever was assigned before the
                // exception, which is null if reading the file failed on the first GetInstance
                // call.
                log.Error("Exception occured due to read settings", e);
            }
        }

        /// <summary>
        /// Copies the support address into Globals and migrates version 1 settings to version 2.
        /// Empty DmsStatusWorkflowRejected and DmsStatusWorkflowAborted take the
        /// DmsStatusWorkflowError value: with version 1 and only the error status set, all three
        /// end up equal and the version becomes 2. SettingsVersion must have a value here, or
        /// .Value throws.
        /// </summary>
        private void PostProcessLoadedValues()
        {
            Globals.SUPPORT_ADDRESS = Settings.SupportAddress;

            if (Settings.SettingsVersion.Value == 1)
            {
                Settings.SettingsVersion += 1;
                log.Info("Migrating Settings to " + Settings.SettingsVersion);
                log.Info("Using DmsStatusWorkflowError value (" + Settings.DmsStatusWorkflowError + ") for DmsStatusWorkflowRejected and DmsStatusWorkflowAborted");

                if (string.IsNullOrEmpty(Settings.DmsStatusWorkflowRejected))
                {
                    Settings.DmsStatusWorkflowRejected = Settings.DmsStatusWorkflowError;
                }
                if (string.IsNullOrEmpty(Settings.DmsStatusWorkflowAborted))
                {
                    Settings.DmsStatusWorkflowAborted = Settings.DmsStatusWorkflowError;
                }
            }
        }

        /// <summary>
        /// Errors while writing are only logged. Proxy credentials are stored in the Credential
        /// Manager when both username and password are non-empty. Otherwise an existing entry is
        /// removed, so clearing either field deletes the stored credential.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var json = JsonConvert.SerializeObject(Settings);
                File.WriteAllText(PathNames.LocalRoamingSettingsFileName, json, Encoding.UTF8);
                if (!string.IsNullOrEmpty(Settings.ProxyUsername) && !string.IsNullOrEmpty(Settings.ProxyPassword))
                {
                    CredentialManager.SaveCredentials("FP Sign Torderel Connector - Proxy", new NetworkCredential(Settings.ProxyUsername, Settings.ProxyPassword));
                }
                else
                {
                    if (CredentialManager.GetCredentials("FP Sign Torderel Connector - Proxy") != null)
                    {
                        CredentialManager.RemoveCredentials("FP Sign Torderel Connector - Proxy");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Exception occured due to write settings", e);
            }
        }
    }
}
