/*
 * Exercises the settings service inside a TestProfile that each test disposes at the end. A
 * roaming JSON file, registry presets and the credential store all feed
 * SettingsService.GetInstance. The tests check how these sources are merged, which defaults apply,
 * how an older settings version is migrated, and what saving writes back to the file and the
 * credential store. Further tests cover the registry preload, the defaults for certificate checks,
 * and the .reg text that RegistryExport produces.
 */
using System.IO;
using AdysTech.CredentialManager;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Models;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Torderel.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The credential target used for the proxy login. The test reads and writes it directly to
        /// check that saving keeps it in step with ProxyUsername.
        /// </summary>
        private const string ProxyTarget = "FP Sign Torderel Connector - Proxy";

        [Fact]
        public void LoadsFileAppliesPresetsDefaultsAndMigratesThenSaves()
        {
            using (var profile = new TestProfile())
            {
                // The file is at settings version 1, with its own host and a value for the old
                // failed-workflow status key.
                File.WriteAllText(PathNames.LocalRoamingSettingsFileName,
                    "{\"SettingsVersion\":1,\"TorderelConnectHost\":\"from-file\",\"TorderelStateWorkflowFailed\":\"Fehler\"}");
                CredentialManager.SaveCredentials(ProxyTarget, new System.Net.NetworkCredential("proxyuser", "secret"));
                using (var presets = profile.Presets())
                {
                    presets.SetValue("TorderelConnectHost", "dms.example");
                    presets.SetValue("SupportAddress", "help@example.org");
                }

                // The expected values show the precedence. The preset host replaces the file's
                // host, the proxy login comes from the credential store, and unset values take
                // defaults such as 120 for the timeout. Migrating to version 2 copies the old
                // failed status into both the rejected and aborted statuses.
                var settings = SettingsService.GetInstance().Settings;

                Assert.Equal("dms.example", settings.TorderelConnectHost);
                Assert.False(Sections.TorderelConnect);
                Assert.Equal("proxyuser", settings.ProxyUsername);
                Assert.Equal("secret", settings.ProxyPassword);
                Assert.Equal(120, settings.TimeoutLorreTix);
                Assert.Equal(PdfFixBehaviour.FIX_SILENTLY, settings.PdfFix);
                Assert.Empty(settings.ExcludedTorderelRelations);
                Assert.True(settings.UploadNewIfDmsDocumentIsMissing);
                Assert.Equal(2, settings.SettingsVersion);
                Assert.Equal("Fehler", settings.DmsStatusWorkflowRejected);
                Assert.Equal("Fehler", settings.DmsStatusWorkflowAborted);
                // The SupportAddress preset ends up in a global value rather than in the model.
                Assert.Equal("help@example.org", Globals.SUPPORT_ADDRESS);

                // Clearing the user name and saving deletes the stored credential and keeps the
                // proxy user out of the JSON file, while the preset host is still written.
                settings.ProxyUsername = null;
                SettingsService.GetInstance().SaveSettings();
                Assert.Null(CredentialManager.GetCredentials(ProxyTarget));
                var saved = JObject.Parse(File.ReadAllText(PathNames.LocalRoamingSettingsFileName));
                Assert.Equal("dms.example", (string)saved["TorderelConnectHost"]);
                Assert.Null(saved["ProxyUsername"]);

                // Setting a name again stores a new credential under the same target.
                settings.ProxyUsername = "other";
                SettingsService.GetInstance().SaveSettings();
                Assert.Equal("other", CredentialManager.GetCredentials(ProxyTarget).UserName);
            }
        }

        [Fact]
        public void WithoutFileRegistryPresetsAndDefaultsMakeTheModel()
        {
            using (var profile = new TestProfile())
            {
                using (var presets = profile.Presets())
                {
                    presets.SetValue("TorderelConnectProtocol", "ftp://");
                    presets.SetValue("TimeoutLorreTixConnect", 30, RegistryValueKind.DWord);
                    presets.SetValue("PdfFix", "Abfragen");
                }

                var settings = SettingsService.GetInstance().Settings;

                Assert.Equal(Constants.Protocols[0], settings.TorderelConnectProtocol);
                Assert.Equal(30, settings.TimeoutLorreTix);
                Assert.Equal(PdfFixBehaviour.ASK_USER, settings.PdfFix);
                Assert.Equal("58452", settings.TorderelConnectPort);
                Assert.False(SettingsService.Exists);
            }
        }

        [Theory]
        [InlineData(nameof(SettingsModel.TorderelConnectTrustAllSSLCerts))]
        [InlineData(nameof(SettingsModel.AgentServiceTrustAllSSLCerts))]
        public void FreshSettingsKeepCertificateChecks(string property)
        {
            using (new TestProfile())
            {
                // Reflection lets one theory check both trust-all flags, each of which must be
                // false on fresh settings.
                Assert.Equal(false, typeof(SettingsModel).GetProperty(property).GetValue(SettingsService.GetInstance().Settings));
            }
        }

        [Fact]
        public void PreloadSeedsFileOnlyWithHostPortAndProtocol()
        {
            using (var profile = new TestProfile())
            {
                using (var presets = profile.Presets())
                {
                    presets.SetValue("TorderelConnectHost", "dms.example");
                }
                // A host preset alone does not create the file. After port and protocol presets
                // are added, a second preload writes the file, including the port.
                SettingsService.PreloadRegistryValues();
                Assert.False(SettingsService.Exists);

                using (var presets = profile.Presets())
                {
                    presets.SetValue("TorderelConnectPort", "8443");
                    presets.SetValue("TorderelConnectProtocol", "http://");
                }
                SettingsService.PreloadRegistryValues();
                Assert.True(SettingsService.Exists);
                Assert.Contains("8443", File.ReadAllText(PathNames.LocalRoamingSettingsFileName));
            }
        }

        [Fact]
        public void RegistryExportWritesDeleteAndRecreatedKey()
        {
            using (new TestProfile())
            {
                var settings = SettingsService.GetInstance().Settings;
                settings.TorderelConnectHost = "dms.example";
                settings.ProxyDisabled = false;
                settings.PlaceholderKeywords = new System.Collections.ObjectModel.ObservableCollection<string> { "A" };

                // The expected text deletes the key with a leading "-" before recreating it. The
                // timeout 120 appears as dword hex 78, and the placeholder list appears as hex(7)
                // with the UTF-16 bytes of "A". An empty AgentServiceHost is written commented out
                // with ";". The final assert shows that exporting leaves the model unchanged.
                var text = new RegistryExport().GetRegistryExport(settings, "user@example.org", true);

                Assert.StartsWith("Windows Registry Editor Version 5.00", text);
                Assert.Contains("[-HKEY_LOCAL_MACHINE\\SOFTWARE\\Zalritec\\FP Sign TORDEREL Connector]", text);
                Assert.Contains("\"TorderelConnectHost\"=\"dms.example\"", text);
                Assert.Contains("\"DefaultLogin\"=\"user@example.org\"", text);
                Assert.Contains("\"ProxyDisable\"=dword:00000001", text);
                Assert.Contains("\"TimeoutLorreTixConnect\"=dword:00000078", text);
                Assert.Contains("\"PdfFix\"=\"Automatisch beheben\"", text);
                Assert.Contains("\"Placeholders\"=hex(7):41,00", text);
                Assert.Contains(";\"AgentServiceHost\"=\"\"", text);
                Assert.False(settings.ProxyDisabled);
            }
        }
    }
}
