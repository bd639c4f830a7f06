/*
 * Decides whether a user may use a signature option, answering two options directly and otherwise
 * looking up the allowed option ids through the service, with a file-backed cache in front. The
 * cache directory is created if absent, and entries are keyed by a SHA-256 of the lower-cased
 * address joined with the mobile flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using log4net;

namespace TorderelConnectorService;

public class LorreTixSignatureChecker
{
    private static readonly ILog log = LogManager.GetLogger(typeof(LorreTixSignatureChecker));
    private readonly LorreTixService svc;
    private readonly FileCache cache;
    /// <summary>
    /// Minutes; used both as the default sliding expiration and as the absolute expiry of each
    /// written entry.
    /// </summary>
    readonly int cacheDuration = 60;
    private static readonly SignatureOption[] whitelistedOptions =
    {
        SignatureOption.Confirmation,
        SignatureOption.AdvancedSignature
    };

    public LorreTixSignatureChecker(LorreTixService svc)
    {
        this.svc = svc;
        log.Debug("Initializing cache");
        Directory.CreateDirectory(PathNames.CacheDirForSignatureOptions);

        cache = new FileCache(PathNames.CacheDirForSignatureOptions)
        {
            AccessTimeout = TimeSpan.FromSeconds(5),
            DefaultPolicy = new CacheItemPolicy
            {
                SlidingExpiration = TimeSpan.FromMinutes(cacheDuration)
            }
        };
    }

    public bool IsSignatureLevelAllowed(string userEMailAddress, bool externalMobilePresent, SignatureOption signatureOptionParam)
    {
        log.Debug($"IsSignatureLevelAllowed({userEMailAddress}, {externalMobilePresent}, {signatureOptionParam}");

        // Whitelisted options return true before any cache read or service call.
        if (whitelistedOptions.Contains(signatureOptionParam))
        {
            return true;
        }

        SignatureOption signatureOption = signatureOptionParam;
        // The no-auth mobile TAN variant is looked up under the plain mobile TAN id, so both share
        // one allowed-list entry.
        if (signatureOption == SignatureOption.AdvancedSignatureMobileTanNoAuth)
        {
            signatureOption = SignatureOption.AdvancedSignatureMobileTan;
        }

        int[] allowedOptions;
        // The hashed text is the lower-cased address followed by True or False, so address case
        // does not split entries but the mobile flag does.
        string cachekey = Tools.Sha256(userEMailAddress.ToLowerInvariant() + externalMobilePresent.ToString());
        string? cachedValue = (string?)cache[cachekey];
        if (!string.IsNullOrEmpty(cachedValue))
        {
            log.Debug($"Found cached value for {userEMailAddress}: {cachedValue}");
            // Stored as comma-separated ids; tokens that do not parse are dropped, so 3,5,x yields
            // 3 and 5.
            allowedOptions = cachedValue.Split(',').Where(val => IsInt(val)).Select(val => int.Parse(val)).ToArray();
        }
        else
        {
            log.Debug($"No cached value found for {userEMailAddress}");
            allowedOptions = svc.GetAvailableSignatureOptionIds(userEMailAddress, externalMobilePresent);
            // An empty result is not cached, so the next call asks the service again.
            if (allowedOptions.Length == 0)
            {
                    log.Warn($"No signature options for {userEMailAddress}, {externalMobilePresent}");
                }
            else
            {
                WriteToCache(cachekey, String.Join(",", allowedOptions));
            }
        }
        // The option's enum value is compared with the allowed ids.
        return allowedOptions.Contains((int)signatureOption);
    }

    private bool IsInt(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }
        return int.TryParse(str, out _);
    }

    private void WriteToCache(string key, object value)
    {
        // Passes an absolute expiry 60 minutes from now instead of relying on the default sliding
        // policy.
        cache.Add(key, value, DateTime.Now.AddMinutes(cacheDuration));
    }
}
