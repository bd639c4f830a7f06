using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DE.Zalritec.Torderel.Configuration;
using Microsoft.Win32;

namespace Torderel.Tests
{
    /// <summary>
    /// Gives a test its own user profile folders (Mono reads them from the XDG variables), an
    /// empty HKLM preset key and a fresh SettingsService; restores everything on Dispose.
    /// </summary>
    public sealed class TestProfile : IDisposable
    {
        public const string PresetKey = @"SOFTWARE\Zalritec\FP Sign TORDEREL Connector";
        private static readonly string[] Variables = { "XDG_CONFIG_HOME", "XDG_DATA_HOME" };
        private readonly string[] saved = new string[Variables.Length];

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "torderel-test-" + Guid.NewGuid().ToString("N"));

        public TestProfile()
        {
            for (int i = 0; i < Variables.Length; i++)
            {
                saved[i] = Environment.GetEnvironmentVariable(Variables[i]);
                Environment.SetEnvironmentVariable(Variables[i], Path.Combine(Root, Variables[i]));
            }
            Registry.LocalMachine.DeleteSubKeyTree(PresetKey, false);
            ResetSettingsService();
        }

        public RegistryKey Presets() => Registry.LocalMachine.CreateSubKey(PresetKey);

        public static void ResetSettingsService()
        {
            typeof(SettingsService).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (var section in typeof(Sections).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                section.SetValue(null, true);
            }
        }

        /// <summary>A free 127.0.0.1 port for a stand-in server.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The LorreTix connection factory is one per process; a test starts with none.</summary>
        public static void ResetLorreTixConnectionFactory() =>
            typeof(TorderelConnectorService.LorreTixConnectionFactoryV2).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>Points the LorreTix workflow, sign-in, user and licence addresses at a LorreTix stand-in.</summary>
        public static void UseLorreTix(SettingsModel settings, Servers.StubApi lorreTix)
        {
            settings.LorreTixWorkflowUrl = settings.LorreTixAuthUrl = settings.LorreTixUserUrl = lorreTix.BaseUrl + "api/v2";
            settings.LicenseUrl = lorreTix.BaseUrl + "license";
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(PresetKey, false);
            ResetSettingsService();
            for (int i = 0; i < Variables.Length; i++)
            {
                Environment.SetEnvironmentVariable(Variables[i], saved[i]);
            }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
