/*
 * Fetches signed license data from a REST endpoint, verifies an RSA signature over the raw
 * response bytes against a set of public keys, checks that the license timestamp is recent, and
 * publishes the result as Features. A verified response is written to two cache files, which the
 * constructor and any failed update reload and re-verify the same way. Updates run either from an
 * hourly timer started by StartPolling or synchronously from UpdateIfNecessary. The Updating flag
 * and PropertyChanged tell listeners when features or update state change. cachedValueAvailable
 * links these paths: it picks the timer's start delay and lets UpdateIfNecessary skip the network.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.helpers;
using DE.Zalritec.Torderel.CommonLib.Models.License;
using DE.Zalritec.Torderel.CommonLib.Settings;
using License.Model;
using log4net;
using Newtonsoft.Json;
using RestSharp;

namespace License
{
    public class LicenseService : System.ComponentModel.INotifyPropertyChanged, ILicenseService
    {
        /// <summary>
        /// Optional; when set, DoUpdate asks it to re-authenticate before each request.
        /// </summary>
        public Service.ILicenseAuthenticationProvider AuthenticationProvider { get; set; }

        private readonly ILicenseConnectionFactory connectionFactory;
        private static readonly ILog log = LogManager.GetLogger(typeof(LicenseService));
        /// <summary>
        /// Created once by StartPolling; a non-null value means polling is already running.
        /// </summary>
        private System.Threading.Timer timer;
        private bool updating;
        /// <summary>
        /// True after a cached or fetched license passed both the signature and the timestamp
        /// check; StartPolling and UpdateIfNecessary read it.
        /// </summary>
        private bool cachedValueAvailable = false;

        private const String LIC_FILENAME = "license.json";
        private const String SIG_FILENAME = "license.sig";

        /// <summary>
        /// Base64 keys, optionally PEM-wrapped; a signature is accepted if any one of them verifies
        /// it.
        /// </summary>
        private readonly string[] publicKeys;
        private readonly string licenseName;
        private readonly string sigName;

        /// <summary>
        /// Each shorter constructor fills in defaults from Constants and ends in the four-argument
        /// constructor.
        /// </summary>
        public LicenseService(ILicenseConnectionFactory connectionFactory)
            : this(connectionFactory, Constants.LICENSE_SIG_PUB_KEYS)
        {
            // nothing to do
        }

        public LicenseService(ILicenseConnectionFactory connectionFactory, params string[] publicKeys)
            : this(connectionFactory, publicKeys, Constants.APDDATA_DIR)
        {
            // nothing to do
        }

        public LicenseService(ILicenseConnectionFactory connectionFactory, string licenseDir)
            : this(connectionFactory, Constants.LICENSE_SIG_PUB_KEYS, licenseDir)
        { }

        private LicenseCollection features = new LicenseCollection();

        /// <summary>
        /// Resolves both cache paths and loads the cache immediately, so Features and
        /// cachedValueAvailable are set before StartPolling or UpdateIfNecessary read them.
        /// </summary>
        public LicenseService(ILicenseConnectionFactory connectionFactory, string[] publicKeys, string licenseDir)
        {
            this.connectionFactory = connectionFactory;
            this.publicKeys = publicKeys;
            log.Debug("Using directory for caching: " + licenseDir);
            this.licenseName = Path.Combine(licenseDir, LIC_FILENAME);
            this.sigName = Path.Combine(licenseDir, SIG_FILENAME);
            LoadCachedLicense();
        }

        /// <summary>
        /// Returns true only when both cache files exist, the stored signature verifies and the
        /// timestamp lies inside the CheckLicense window; Features then holds the cached licenses.
        /// </summary>
        public bool LoadCachedLicense()
        {
            try
            {
                // A missing file returns false and leaves Features and cachedValueAvailable as
                // they were.
                if (!File.Exists(licenseName) || !File.Exists(sigName))
                {
                    log.Debug("no cached license (" + licenseName + ") or signature (" + sigName + ") found");
                    return false;
                }

                byte[] json;
                string sig;

                try
                {
                    json = File.ReadAllBytes(licenseName);
                    sig = File.ReadAllText(sigName, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    // Read errors likewise return false without changing any state.
                    log.Info("Could not load cached license: " + ex.Message, ex);
                    return false;
                }

                try
                {
                    // The .sig file holds the Base64 text that DoUpdate saved; invalid Base64
                    // throws here and is handled like a failed check.
                    CheckSignature(json, Convert.FromBase64String(sig));
                }
                catch (Exception ex)
                {
                    log.Debug(ex.Message, ex);
                    log.Warn("Signature check failed!");

                    // An unverifiable cache clears the features and deletes both files, so it is
                    // not loaded again; delete errors are only logged.
                    Features = new LicenseCollection();
                    try
                    {
                        File.Delete(licenseName);
                        File.Delete(sigName);
                    }
                    catch (Exception ex2)
                    {
                        log.Debug(ex2.Message, ex2);
                    }
                    return false;
                }

                // Parsing happens only after verification, so the timestamp checked is the signed
                // one.
                var lic = JsonConvert.DeserializeObject<LorreTixLicenseResponse>(Encoding.UTF8.GetString(json));
                if (CheckLicense(lic))
                {
                    // Cache is valid.
                    Features = new LicenseCollection() {Licenses = lic.Licenses};
                    cachedValueAvailable = true;
                    return true;
                }

                // A timestamp outside the window clears the features but keeps the files; they
                // fail the same check on the next load.
                Features = new LicenseCollection();
                cachedValueAvailable = false;
                return false;
            }
            catch (Exception e)
            {
                // Catches parse errors and anything else not handled above, and resets to no
                // licenses.
                log.Warn("Loading of cached license failed: " + e.Message, e);
                Features = new LicenseCollection();
                cachedValueAvailable = false;
                return false;
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so an update still succeeds in memory when the cache
        /// directory cannot be written.
        /// </summary>
        private void SaveToCache(byte[] license, byte[] signature)
        {
            try
            {
                log.Debug("Saving license to " + licenseName);
                File.WriteAllBytes(licenseName, license);
                log.Debug("Saving license signature to " + sigName);
                File.WriteAllBytes(sigName, signature);
            }
            catch (Exception ex)
            {
                log.Warn("Could not write to license-cache: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// This class assigns a new collection on every change instead of mutating it, so each
        /// change raises PropertyChanged.
        /// </summary>
        public LicenseCollection Features
        {
            get => features;
            set
            {
                features = value;
                OnPropertyChanged();
            }
        }

        public void StartPolling()
        {
            // Repeated calls are ignored once a timer exists.
            if (timer != null)
            {
                return;
            }
            // The period 3600000 ms is one hour; without a valid cache the first check runs at
            // once, otherwise it waits 10 s.
            if (!cachedValueAvailable)
            {
                timer = new Timer(DoUpdate, null, 0, 3600000);
            }
            else
            {
                // start timer in 10 s
                timer = new Timer(DoUpdate, null, 10000, 3600000);
            }
        }

        /// <summary>
        /// Returns at once if a valid license is held. If an update is already running, for example
        /// from the timer, it blocks, checking every 100 ms until Updating turns false, without
        /// starting another; otherwise it runs an update on the calling thread.
        /// </summary>
        public void UpdateIfNecessary()
        {
            if (cachedValueAvailable)
            {
                return;
            }
            if (Updating)
                while (Updating)
                {
                    Thread.Sleep(100);
                }
            else
            {
                DoUpdate();
            }
        }

        /// <summary>
        /// Serves as both the timer callback and the synchronous update; state is unused. Updating
        /// stays true for the whole run, and the finally block resets it after early returns too.
        /// </summary>
        private void DoUpdate(object state = null)
        {
            log.Debug("Checking for licenses");
            Updating = true;
            try
            {
                // A failed re-authentication is only logged; the header checks below decide
                // whether the request is sent.
                if (AuthenticationProvider != null && !AuthenticationProvider.TryReAuthenticate())
                {
                    log.Warn("Authentication failed");
                }

                using (var client = connectionFactory.GetLicenseRestClient())
                {
                    // The client must carry Authorization and tenant default headers; if either is
                    // missing, the method returns with Features and cache state unchanged.
                    if (!client.DefaultParameters.Where(param => param.Name == "Authorization" && param.Type == ParameterType.HttpHeader).Any())
                    {
                        log.Warn("No auth header present");
                        return;
                    }
                    if (!client.DefaultParameters.Where(param => param.Name == "tenant" && param.Type == ParameterType.HttpHeader).Any())
                    {
                        log.Warn("No tenant header present");
                        return;
                    }
                    if (!client.DefaultParameters.Where(param => param.Name == "Authorization" && param.Type == ParameterType.HttpHeader).Any())
                    {
                        log.Warn("No authorization header present");
                        return;
                    }

                    var request = new RestSharp.RestRequest();
                    request.AddHeader("ApplicationIdentifier", "YOUR-APPLICATION-IDENTIFIER");
                    request.AddHeader("scope", "Torderel-Connector");
                    // A missing tenant id is sent as 0.
                    request.AddHeader("tenantId", CurrentContext.TenantIdInt ?? 0);
                    var response = client.Get(request);
                    var rawBytes = response.RawBytes;
                    // The signature arrives as Base64 text in the sig header; a missing header
                    // gives null, which Convert.FromBase64String rejects, so that case ends in the
                    // failed-signature branch.
                    var signature = response.Headers.FirstOrDefault(t => t.Name == "sig")?.Value.ToString();
                    try
                    {
                        // Verified over the exact response bytes before anything is parsed.
                        CheckSignature(rawBytes, Convert.FromBase64String(signature));
                    }
                    catch (Exception)
                    {
                        // A bad signature clears Features and does not reload the cache;
                        // cachedValueAvailable stays as it was.
                        log.Warn("Signature check failed!");
                        Features = new LicenseCollection();
                        return;
                    }

                    LorreTixLicenseResponse lic = JsonConvert.DeserializeObject<LorreTixLicenseResponse>(Encoding.UTF8.GetString(rawBytes));

                    if (CheckLicense(lic))
                    {
                        // Features are published, then the raw bytes and the Base64 signature text
                        // are cached exactly as received so LoadCachedLicense can re-verify them.
                        Features = new LicenseCollection() {Licenses = lic.Licenses};

                        // Cache signed data
                        SaveToCache(rawBytes, Encoding.UTF8.GetBytes(signature));
                        cachedValueAvailable = true;
                    }
                    else
                    {
                        // A timestamp outside the window clears the features and leaves any older
                        // cache files in place.
                        Features = new LicenseCollection();
                        cachedValueAvailable = false;
                    }
                }
            }
            catch (Exception ex1)
            {
                var ex = ExceptionTools.Unwrap(ex1);
                log.Warn($"License checking failed: {ex.Message}", ex);
                // Any other failure, such as a network or parse error, falls back to reloading the
                // cache, which is re-verified.
                LoadCachedLicense();
            }
            finally
            {
                Updating = false;
            }
        }

        /// <summary>
        /// Throws LicenseIntegrityException unless at least one public key verifies signature as an
        /// RSA PKCS#1 v1.5 signature over the SHA-256 hash of json; returns normally on success.
        /// </summary>
        private void CheckSignature(byte[] json, byte[] signature)
        {
            if (signature == null || signature.Length == 0)
            {
                log.Warn("no update signature data available");
                throw new Service.LicenseIntegrityException("no signature data available");
            }

            bool signatureMatches = false;

            try
            {
                SHA256 hashAlgo = SHA256.Create();
                log.Debug("computing hash");
                var hashResult = hashAlgo.ComputeHash(json);
                log.Debug("computed hash: " + BitConverter.ToString(hashResult));

                log.Debug("Decrypting signature");
                // Keys are tried in order and the loop stops at the first match; with no keys
                // signatureMatches stays false. An exception for any key, including one raised
                // when DecodeX509PublicKey returns null, leaves the loop and is wrapped below.
                foreach (var key in this.publicKeys)
                {
                    log.Debug("Checking signature with public key");
                    using (var rsa = DecodeX509PublicKey(Convert.FromBase64String(TryDecodeOpenSSLKey(key))))
                    {
                        signatureMatches = rsa.VerifyHash(hashResult,
                            CryptoConfig.MapNameToOID("SHA256"), signature);
                    }

                    log.Debug($"signatureMatches: {signatureMatches}");
                    if (signatureMatches)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message, ex);
                throw new Service.LicenseIntegrityException("Update signature check failed: " + ex.Message);
            }

            if (!signatureMatches)
            {
                log.Warn("Signature validation failed");
                throw new Service.LicenseIntegrityException("Signature validation failed");
            }

            log.Debug("signature matches");
        }

        /// <summary>
        /// Strips the PEM header and footer and the outer whitespace, leaving the Base64 body;
        /// Convert.FromBase64String ignores line breaks inside it. Input without the markers is
        /// only trimmed.
        /// </summary>
        public string TryDecodeOpenSSLKey(string input)
        {
            return input.Replace("-----BEGIN PUBLIC KEY-----", String.Empty)
                .Replace("-----END PUBLIC KEY-----", String.Empty)
                .Trim();
        }

        /// <summary>
        /// Reads the key bytes in a fixed layout and returns an RSA provider that holds their
        /// modulus and exponent, or null on any unexpected byte.
        /// </summary>
        private static RSACryptoServiceProvider DecodeX509PublicKey(byte[] x509Key)
        {
            byte[] SeqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

            using (MemoryStream stream = new MemoryStream(x509Key))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                try
                {
                    // Each two-byte switch accepts only the listed values and skips the one or two
                    // bytes after them; any other value returns null.
                    ushort twobytes = reader.ReadUInt16();
                    switch (twobytes)
                    {
                        case 0x8130:
                            reader.ReadByte();
                            break;
                        case 0x8230:
                            reader.ReadInt16();
                            break;
                        default:
                            return null;
                    }

                    // The next 15 bytes must equal SeqOID exactly; a short read at the end of the
                    // data also fails the comparison.
                    if (!CompareBytearrays(reader.ReadBytes(15), SeqOID))
                        return null;

                    twobytes = reader.ReadUInt16();
                    switch (twobytes)
                    {
                        case 0x8103:
                            reader.ReadByte();
                            break;
                        case 0x8203:
                            reader.ReadInt16();
                            break;
                        default:
                            return null;
                    }

                    if (reader.ReadByte() != 0x00)
                        return null;

                    twobytes = reader.ReadUInt16();
                    switch (twobytes)
                    {
                        case 0x8130:
                            reader.ReadByte();
                            break;
                        case 0x8230:
                            reader.ReadInt16();
                            break;
                        default:
                            return null;
                    }

                    twobytes = reader.ReadUInt16();
                    byte lowbyte = 0x00;
                    byte highbyte = 0x00;

                    // The modulus length follows in either one byte (lowbyte only) or two bytes
                    // read high then low.
                    switch (twobytes)
                    {
                        case 0x8102:
                            lowbyte = reader.ReadByte();
                            break;
                        case 0x8202:
                            highbyte = reader.ReadByte();
                            lowbyte = reader.ReadByte();
                            break;
                        default:
                            return null;
                    }
                    // Example: highbyte 0x01 and lowbyte 0x01 give 257.
                    int modulusLength = BitConverter.ToInt32(new byte[] { lowbyte, highbyte, 0x00, 0x00 }, 0);

                    // The first modulus byte is peeked: a leading zero is skipped and not counted,
                    // so a length of 257 with a leading zero yields a 256-byte modulus.
                    byte firstbyte = reader.ReadByte();
                    reader.BaseStream.Seek(-1, SeekOrigin.Current);

                    if (firstbyte == 0x00)
                    {
                        reader.ReadByte();
                        modulusLength--;
                    }

                    byte[] modulus = reader.ReadBytes(modulusLength);

                    // The exponent must start with 0x02 followed by a one-byte length.
                    if (reader.ReadByte() != 0x02)
                        return null;
                    int exponentLength = reader.ReadByte();
                    byte[] exponent = reader.ReadBytes(exponentLength);

                    // ---------  set up key info structure  --------
                    RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                    RSAParameters RSAKeyInfo = new RSAParameters();
                    RSAKeyInfo.Modulus = modulus;
                    RSAKeyInfo.Exponent = exponent;
                    // ---------  import key info structure  --------
                    RSA.ImportParameters(RSAKeyInfo);

                    return RSA;
                }
                catch (Exception)
                {
                    // Any exception, such as reading past the end of the data, also yields null.
                    return null;
                }
            }
        }

        /// <summary>
        /// Lengths are checked first, so a short array returns false instead of indexing past b.
        /// </summary>
        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;

            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;

                i++;
            }

            return true;
        }

        /// <summary>
        /// In this class only DoUpdate sets it, so when the timer drives an update, PropertyChanged
        /// is raised on a thread-pool thread.
        /// </summary>
        public bool Updating
        {
            get => updating;
            set
            {
                updating = value;
                OnPropertyChanged();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local so that a handler removed between the null check and the
        /// call cannot cause a null invocation; CallerMemberName supplies the property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler == null)
                return;
            handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Accepts a timestamp no more than 72 hours old and at most 2 hours ahead of local time.
        /// Example: with now at 12:00, 09:00 three days earlier is 75 hours old and fails, while
        /// 13:30 today passes.
        /// </summary>
        private bool CheckLicense(LorreTixLicenseResponse lic)
        {
            if (lic?.Timestamp == null)
            {
                log.Warn("no timestamp found on license");
            }

            // time frame of 72 hours to be valid
            var fromDate = DateTime.Now.AddHours(-72);
            var toDate = DateTime.Now.AddHours(2);
            // optional allow futures license 2h w.r.t. clients DateTime
            log.Debug($"Checking {fromDate} < {lic.Timestamp} < {toDate}");
            if (lic.Timestamp < fromDate)
            {
                log.Warn($"license expired: {lic.Timestamp}");
                return false;
            }

            if (lic.Timestamp > toDate)
            {
                log.Warn($"license not yet valid: {lic.Timestamp}");
                return false;
            }

            return true;
        }
    }
}
