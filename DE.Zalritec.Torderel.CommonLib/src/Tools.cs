/*
 * Static helpers used across the library. They split and join separator lists, read typed values
 * from the Windows registry, and write values back as lines of a .reg import file, mapping enum
 * values to and from their Description attributes. Other helpers hash strings, build a mailto URL
 * whose body draws on the current user context and log folder, derive an identifier from account
 * ids and the application version, check e-mail and web addresses, clean file names and time a
 * call into the log. The methods share no state except the class logger. Each registry writer
 * returns one CRLF-terminated line or an empty string, so callers can concatenate the results.
 */
using DE.Zalritec.Torderel.CommonLib.Settings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace DE.Zalritec.Torderel.CommonLib
{
    public static class Tools
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Tools));
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER that holds the ProgId chosen for http links;
        /// IsStandardBrowserIE reads it.
        /// </summary>
        private const string userChoice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        /// <summary>
        /// Splits on both ',' and ';', trims each item and drops empty ones, so "a; b,,c" gives [a,
        /// b, c]. Null input gives an empty list, not null.
        /// </summary>
        public static List<string> GetListFromString(string value)
        {
            if (value == null)
            {
                return new List<string>();
            }
            return value.Split(',', ';').Select(item => item.Trim()).Where(item => !String.IsNullOrEmpty(item)).ToList();
        }
        public static ObservableCollection<string> GetObservableCollectionFromString(string value)
        {
            List<string> valueList = GetListFromString(value);
            if (valueList == null)
            {
                return null;
            }
            return new ObservableCollection<string>(valueList);
        }

        /// <summary>
        /// Only a value read back as int (a DWORD) counts; a missing key, a string or any other
        /// type gives null. Any non-zero number maps to true, so 2 reads as true.
        /// </summary>
        public static bool? ReadBoolFromRegistry(RegistryKey reg, string key)
        {
            log.Debug("Reading " + reg?.Name + " / " + key);
            if (reg == null)
            {
                return null;
            }
            int? value = reg.GetValue(key) as int?;
            log.Debug("Value: " + value);
            if (value == null)
            {
                return null;
            }
            else
            {
                return Convert.ToBoolean(value);
            }
        }

        /// <summary>
        /// Reads a string value and maps it to the enum member whose Description matches. A missing
        /// value, a text with no match, or any exception (including a null reg) gives null, and
        /// exceptions are logged as errors.
        /// </summary>
        public static T? EnumFromRegistry<T>(RegistryKey reg, string key) where T : struct
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            try
            {
                string value = reg.GetValue(key) as string;
                log.Debug(key + ": " + value);
                return GetEnumFromDescription<T>(value);
            }
            catch (Exception ex)
            {
                log.Error("Error processing " + key + ":" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Null gives an empty string. With the default ";" separator the output splits back
        /// through GetListFromString, as long as the items contain no separators themselves.
        /// </summary>
        public static String GetJoinedList(IEnumerable<String> list, string separator = ";")
        {
            string joinedStr = String.Empty;
            if (list != null)
            {
                joinedStr = String.Join(separator, list);
            }
            return joinedStr;
        }

        public static string GetRegistryEntry(string key, string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return String.Empty;
            }
            // Emits one .reg import line, "key"="value". Backslashes and quotes in the value are
            // escaped as regedit expects; the key is written as it is.
            return "\"" + key + "\"" + "=\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" + "\r\n";
        }

        /// <summary>
        /// Writes the enum's Description text, or its name when it has no Description, as a string
        /// value.
        /// </summary>
        public static string GetRegistryEntryFromEnumDescription(string key, Enum value)
        {
            string description = GetDescription(value);
            return GetRegistryEntry(key, description);
        }

        /// <summary>
        /// Writes the enum member name rather than its Description.
        /// </summary>
        public static string GetRegistryEntryName(string key, Enum value)
        {
            string enumName = Enum.GetName(value.GetType(), value);
            return GetRegistryEntry(key, enumName);
        }

        /// <summary>
        /// Null writes nothing; true and false become dword:00000001 and dword:00000000.
        /// </summary>
        public static string GetRegistryEntry(string key, bool? value)
        {
            if (value == null)
            {
                return String.Empty;
            }
            return "\"" + key + "\"" + "=" + "dword:" + (value == true ? "00000001" : "00000000") + "\r\n";
        }

        /// <summary>
        /// Returns an empty string when forceAddComment is false.
        /// </summary>
        public static string GetCommentedOutRegistryEntry(string key, bool forceAddComment)
        {
            string comment = String.Empty;
            // An empty setting that must still be shown in the export becomes a commented-out line.
            if (forceAddComment)
            {
                comment += ";\"" + key + "\"=\"\"\r\n";
            }
            return comment;
        }

        /// <summary>
        /// Same as the int overload below, but null writes nothing.
        /// </summary>
        public static string GetRegistryEntry(string key, int? value)
        {
            if (value == null)
            {
                return String.Empty;
            }
            return "\"" + key + "\"" + "=" + "dword:" + value.Value.ToString("X8") + "\r\n";
        }

        public static string GetRegistryEntry(string key, IEnumerable<String> values)
        {
            if (values == null || !values.Any())
            {
                return String.Empty;
            }

            // REG_MULTI_SZ as hex(7): each string becomes UTF-16LE bytes with comma-separated hex,
            // each string ends with "00,00" (one UTF-16 null) and the list with one more. For
            // example, "A" gives 41,00,00,00,00,00.
            string[] valuesHex = values.Select(item => Encoding.Unicode.GetBytes(item)).Select(item => BitConverter.ToString(item)).Select(item => item.Replace("-", ",")).ToArray();
            string value = string.Join(",00,00,", valuesHex) + ",00,00,00,00";
            value = "\"" + key + "\"" + "=" + "hex(7):" + value + "\r\n";

            return value;
        }

        /// <summary>
        /// Always eight upper-case hex digits: 255 gives dword:000000FF, and -1 gives
        /// dword:FFFFFFFF through its two's-complement form.
        /// </summary>
        public static string GetRegistryEntry(string key, int value)
        {
            return "\"" + key + "\"" + "=" + "dword:" + string.Format("{0:X8}", value) + "\r\n";
        }

        /// <summary>
        /// Looks up the field named by the value's ToString, so it works only on enum values that
        /// name a single member. It returns the first Description attribute, or the name itself
        /// when none is present.
        /// </summary>
        public static string GetDescription(this object source)
        {
            DescriptionAttribute[] da = (DescriptionAttribute[])(source.GetType().GetField(source.ToString()))
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            return da.Length > 0 ? da[0].Description : source.ToString();
        }

        /// <summary>
        /// Searches the enum's public fields for an exact, case-sensitive Description match. The
        /// hidden instance field that stores the value has no Description and is skipped. An empty
        /// or null text, or no match, gives null.
        /// </summary>
        public static T? GetEnumFromDescription<T>(string description) where T : struct
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            if (String.IsNullOrEmpty(description))
            {
                return null;
            }
            foreach (var field in typeof(T).GetFields())
            {
                DescriptionAttribute attribute =
                    Attribute.GetCustomAttribute(field,
                        typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attribute != null && attribute.Description == description)
                {
                    // The fields are static, so the argument passed to GetValue is ignored.
                    return (T)field.GetValue(field);
                }
            }

            return null;
        }
        /// <summary>
        /// Hashes the UTF-8 bytes and returns 64 lower-case hex characters.
        /// </summary>
        public static string Sha256(string value)
        {
            StringBuilder sb = new StringBuilder();

            using (SHA256 hash = SHA256Managed.Create())
            {
                Encoding enc = Encoding.UTF8;
                Byte[] result = hash.ComputeHash(enc.GetBytes(value));

                foreach (Byte b in result)
                    sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The key or its Progid value may be missing, which yields false. Only a ProgId starting
        /// with IE.HTTP yields true. Any exception is logged as a warning and also yields false.
        /// </summary>
        public static Boolean IsStandardBrowserIE()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(userChoice))
                {
                    var browser = key?.GetValue("Progid");
                    if (browser == null)
                    {
                        return false;
                    }
                    if (browser.ToString().StartsWith("IE.HTTP"))
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex);
            }

            return false;
        }

        /// <summary>
        /// Built anew on each read, so it reflects the current context and version.
        /// </summary>
        public static Uri SupportMailUrlWithPayload
        {
            get
            {
                return GetSupportMailUrl(Globals.SUPPORT_ADDRESS, GetSupportMailSubject(), GetSupportMailBody());
            }
        }

        /// <summary>
        /// Adds the query only when there is something to add. A subject alone gives
        /// "?subject=...", both parts give "?subject=...&amp;body=...", and neither leaves the
        /// plain recipient after "mailto:".
        /// </summary>
        public static Uri GetSupportMailUrl(string to, string subject, string body)
        {
            string mailToUrl = "mailto:";
            List<string> parts = new List<string>();

            mailToUrl += to;

            if (!String.IsNullOrEmpty(subject))
            {
                // EscapeDataString escapes spaces as %20 rather than "+", which mail clients would
                // otherwise show literally, and also '&', '?' and '#', so they stay in the text.
                parts.Add("subject=" + Uri.EscapeDataString(subject));
            }

            if (!String.IsNullOrEmpty(body))
            {
                parts.Add("body=" + Uri.EscapeDataString(body));
            }

            for (int i = 0; i < parts.Count; i++)
            {
                if (i == 0)
                {
                    mailToUrl += "?";
                }
                else
                {
                    mailToUrl += "&";
                }

                mailToUrl += parts[i];
            }

            return new Uri(mailToUrl);
        }

        public static string GetSupportMailSubject()
        {
            return "Supportanfrage für FP Sign TORDEREL Connector, Version " + Constants.ApplicationVersion;
        }

        /// <summary>
        /// German template that asks for a problem description and for the log files from the logs
        /// folder. Each context value that is set (login, tenant, last error, correlation token) is
        /// appended on its own CRLF-separated line, in that fixed order. Values that are not set
        /// are left out.
        /// </summary>
        public static string GetSupportMailBody()
        {
            string body = "Sehr geehrte Damen und Herren,\r\n\r\n[Problembeschreibung]\r\n\r\nBitte hängen Sie, wenn möglich, die aktuellen Logdateien aus dem Verzeichnis\r\n" + PathNames.LogsDir + "\r\n an diese Nachricht an.\r\n\r\n\r\n";
            if (!string.IsNullOrEmpty(CurrentContext.Username))
            {
                if (!string.IsNullOrEmpty(body))
                {
                    body += "\r\n";
                }
                body += "FP Sign Login: " + CurrentContext.Username;
            }
            if (!string.IsNullOrEmpty(CurrentContext.TenantId))
            {
                if (!string.IsNullOrEmpty(body))
                {
                    body += "\r\n";
                }
                body += "FP Sign Mandant: " + CurrentContext.TenantId;
            }
            if (!string.IsNullOrEmpty(CurrentContext.LastError))
            {
                if (!string.IsNullOrEmpty(body))
                {
                    body += "\r\n";
                }
                body += "Letzter Fehler: " + CurrentContext.LastError;
            }
            if (!string.IsNullOrEmpty(CurrentContext.CorrelationToken))
            {
                if (!string.IsNullOrEmpty(body))
                {
                    body += "\r\n";
                }
                body += "CorrelationToken: " + CurrentContext.CorrelationToken;
            }

            return body;
        }

        /// <summary>
        /// Copys a property value from source object to target object, if set on source object..
        /// </summary>
        /// <typeparam name="T">Object type of both objects ( must be typeof( object ) of the property )</typeparam>
        /// <param name="propertyName">Property name</param>
        /// <param name="source">Source object</param>
        /// <param name="target">Target object</param>
        /// <returns>true, if property was set ( not null ).</returns>
        public static bool CopyIfPresent<T>(string propertyName, T source, T target)
        {
            // The property is looked up on the static type T and must be public there; otherwise
            // prop is null and the next line throws. Value-type properties are boxed and never
            // null, so they are always copied, even at their default value.
            var prop = typeof(T).GetProperty(propertyName);
            var value = prop.GetValue(source);
            if (value != null)
            {
                prop.SetValue(target, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Angle brackets become parentheses and the other characters that Windows rejects in file
        /// names become "_". The final Replace makes one pass, so "a::b" becomes "a__b" and then
        /// "a_b".
        /// </summary>
        public static string SanitizeFilename(this string filename)
        {
            return filename.Replace("<", "(")
                         .Replace(">", ")")
                         .Replace("\\", "_")
                         .Replace("\"", "_")
                         .Replace("|", "_")
                         .Replace("'", "_")
                         .Replace("/", "_")
                         .Replace(":", "_")
                         .Replace("?", "_")
                         .Replace("*", "_")
                         .Replace("__", "_");
        }

        /// <summary>
        /// Joins two GUIDs with "-": one from the user and tenant ids (0 when unset), one from a
        /// hash of a constant text and the version digits. Any failure is logged at debug level and
        /// leaves an empty string.
        /// </summary>
        public static string GetIdentifier()
        {
            string identifier = "";
            try
            {
                long userId = CurrentContext.UserIdInt ?? 0;
                long tenantId = CurrentContext.TenantIdInt ?? 0;
                var accountGuid = GuidTools.GuidFromULongs((ulong)userId, (ulong)tenantId);

                string text = "unknown";
                ulong textHash;
                using (var provider = new SHA1Managed())
                {
                    // Takes the first eight bytes of the SHA-1 hash as one unsigned 64-bit number.
                    textHash = BitConverter.ToUInt64(provider.ComputeHash(Encoding.UTF8.GetBytes(text)), 0);
                }
                var version = Constants.ApplicationVersion;
                // Keeps only digits, so a version "1.2.3" becomes 123. A version with no digits
                // leaves "", and the conversion then throws; too many digits overflow. Both cases
                // are caught below and return "".
                version = new Regex("[^\\d]").Replace(version, "");
                var versionNumber = Convert.ToUInt64(version);

                var versionGuid = GuidTools.GuidFromULongs(textHash, versionNumber);

                identifier = accountGuid.ToString() + "-" + versionGuid.ToString();
            }
            catch (Exception ex)
            {
                log.Debug(ex);
            }

            return identifier;
        }

        /// <summary>
        /// The parsed address must equal the input exactly, which rejects forms with a display name
        /// such as "Name &lt;x@y&gt;". A space anywhere also fails. Parse errors are logged at info
        /// level and return false.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            try
            {
                System.Net.Mail.MailAddress addr = new System.Net.Mail.MailAddress(email);
                if (email.Contains(" "))
                {
                    log.Info("Invalid email (contains space): " + email);
                    return false;
                }
                return addr.Address == email;
            }
            catch
            {
                log.Info("Invalid email: " + email);
                return false;
            }
        }

        public static bool IsValidWebUrl(string url)
        {
            Uri uriResult;
            bool result = Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uriResult);
            if (!result)
            {
                return false;
            }
            if (!uriResult.IsAbsoluteUri)
            {
                return false;
            }

            if (uriResult.Scheme.ToLower() != "http" && uriResult.Scheme.ToLower() != "https")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Describes any pass-through method invocation that logs the time the function needed to evaluate.
        /// </summary>
        public static T Timed<T>(this T param, Expression<Func<T, T>> actionExpr,
            [CallerMemberName] string caller = "")
        {
            // The expression is compiled on every call, and that cost falls before the stopwatch
            // starts, so it is not counted in the logged time.
            var func = actionExpr.Compile();
            var methodName = "Unknown";
            // Only a body that is a method call yields a name, so x => x.Trim() logs "Trim"; any
            // other body logs "Unknown".
            if (actionExpr.Body is MethodCallExpression invokedMethod)
                methodName = invokedMethod.Method.Name;
            var sw = Stopwatch.StartNew();
            try
            {
                return func(param);
            }
            finally
            {
                // Runs in finally, so the time is logged even when the call throws. The logger is
                // the one for type T, not the class logger.
                log4net.LogManager.GetLogger(typeof(T)).Debug($"[Timing] {methodName}: {sw.ElapsedMilliseconds}ms");
            }
        }


    }
}
