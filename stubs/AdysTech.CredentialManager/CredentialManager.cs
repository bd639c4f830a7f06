// Stand-in for the AdysTech.CredentialManager package (the Windows credential store), which is
// not served here. Keeps generic credentials per user in a file under the roaming profile, with
// only the members the connector calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace AdysTech.CredentialManager
{
    /// <summary>
    /// Unlike the package, which uses the Windows credential store, this stub keeps each credential
    /// as one tab-separated line of percent-escaped fields in a per-user file, and reads and
    /// rewrites the whole file under one lock on every call.
    /// </summary>
    public enum CredentialType
    {
        Generic = 1
    }

    public enum Persistence
    {
        Session = 1,
        LocalComputer = 2,
        Enterprise = 3
    }

    public static class CredentialManager
    {
        private static readonly object sync = new object();

        internal static string StoreFile =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "credential-store", "credentials.txt");

        public static NetworkCredential GetCredentials(string target, CredentialType type = CredentialType.Generic)
        {
            lock (sync)
            {
                return Read().TryGetValue(Key(target, type), out var credential) ? credential : null;
            }
        }

        /// <summary>
        /// The persistence argument is ignored here, so every entry goes to the same file, whereas
        /// the package passes it to the Windows store to choose session, machine or enterprise
        /// scope.
        /// </summary>
        public static bool SaveCredentials(string target, NetworkCredential credential, CredentialType type = CredentialType.Generic,
            bool allowBlankPassword = false, Persistence persistence = Persistence.LocalComputer)
        {
            if (credential == null || (!allowBlankPassword && string.IsNullOrEmpty(credential.Password)))
            {
                throw new ArgumentException("A credential with a password is required", nameof(credential));
            }
            lock (sync)
            {
                var all = Read();
                all[Key(target, type)] = new NetworkCredential(credential.UserName, credential.Password, credential.Domain);
                Write(all);
                return true;
            }
        }

        public static bool RemoveCredentials(string target, CredentialType type = CredentialType.Generic)
        {
            lock (sync)
            {
                var all = Read();
                if (!all.Remove(Key(target, type)))
                {
                    return false;
                }
                Write(all);
                return true;
            }
        }

        private static string Key(string target, CredentialType type) => type + ":" + target;

        private static Dictionary<string, NetworkCredential> Read()
        {
            var all = new Dictionary<string, NetworkCredential>();
            if (!File.Exists(StoreFile))
            {
                return all;
            }
            foreach (var line in File.ReadAllLines(StoreFile))
            {
                var parts = line.Split('\t').Select(Uri.UnescapeDataString).ToArray();
                if (parts.Length == 4)
                {
                    all[parts[0]] = new NetworkCredential(parts[1], parts[2], parts[3]);
                }
            }
            return all;
        }

        private static void Write(Dictionary<string, NetworkCredential> all)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            File.WriteAllLines(StoreFile, all.Select(entry => string.Join("\t",
                new[] { entry.Key, entry.Value.UserName, entry.Value.Password, entry.Value.Domain ?? "" }.Select(Uri.EscapeDataString))));
        }
    }
}
