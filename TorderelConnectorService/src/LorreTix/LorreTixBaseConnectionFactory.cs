/*
 * Base for factories that build RestSharp clients for the LorreTix API. Each call creates a fresh
 * client from the stored settings: an optional timeout, the BaseUrl property, then proxy and
 * defaults from ConnectionFactoryTools, then optional Authorization and Tenant headers. BaseUrl,
 * BearerToken and TenantId are read when a client is built, so they must be set before then.
 */
using System;
using com.lorretix.apiv2;
using DE.Zalritec.Torderel.TorderelConnectorService;
using DE.Zalritec.Torderel.Configuration;
using System.Net;
using TorderelConnectorService.Torderel;
using log4net;
using RestSharp;

namespace TorderelConnectorService.LorreTix;

public abstract class LorreTixBaseConnectionFactory
{
    private static ILog Log { get; } = LogManager.GetLogger(typeof(LorreTixBaseConnectionFactory));
    
    private SettingsModel Settings { get; }
    
    protected internal string TenantId { get; set; }
    
    protected internal string BearerToken { get; set; }

    internal Uri BaseUrl { get; set; }

    public virtual RestClient GetRestClient()
    {
        // The public parameterless overload builds a client with neither the Authorization nor the
        // Tenant header.
        return GetRestClient(false, false);
    }

    protected LorreTixBaseConnectionFactory(SettingsModel settings)
    {
        Log.Debug($"Creating new {GetType().Name}");
        Settings = settings;
    }
    
    protected virtual RestClient GetRestClient(bool includeAuthentication, bool includeTenantId)
    {
        var options = new RestClientOptions();
        // TimeoutLorreTix counts seconds; when it is null, the options keep RestSharp's default
        // timeout.
        if (Settings.TimeoutLorreTix != null)
            options.Timeout = TimeSpan.FromSeconds(Settings.TimeoutLorreTix.Value);
        options.BaseUrl = BaseUrl;
        ConnectionFactoryTools.AddProxy(options, Settings);
        var client = new RestClient(options);
        ConnectionFactoryTools.SetDefaults(client);
        // The token is the whole header value, so any scheme prefix must already be part of
        // BearerToken; a null or empty token leaves the header out.
        if (includeAuthentication && !string.IsNullOrEmpty(BearerToken))
            client.AddDefaultHeader("Authorization", BearerToken);
        if (includeTenantId && !string.IsNullOrEmpty(TenantId))
            client.AddDefaultHeader("Tenant", TenantId);
        return client;
    }
}
