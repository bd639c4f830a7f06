/*
 * Decides from a domain name whether a document's domain supports client addresses, law addresses
 * or order management. The constructor starts a background fetch of the server's domain list, and
 * every lookup with a non-empty name waits for that task first. Each entry maps a display Name to
 * a DomainName category. A blank entry, a failed request or a null factory replaces the whole list
 * with a fixed fallback, in which five names map to the client category. Order management is
 * answered exactly like client-address support.
 */
using DE.Zalritec.Torderel.TorderelLib;
using DE.Zalritec.Torderel.TorderelLib.Api;
using DE.Zalritec.Torderel.TorderelLib.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TorderelConnectorService.Exceptions;

namespace TorderelConnectorService.Torderel
{
    public class DomainsService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DomainsService));

        /// <summary>
        /// Static, so fetches started by separate instances run one at a time.
        /// </summary>
        private static readonly object lockHelper = new object();

        private const string CLIENT_DOMAIN_NAME = "Mandanten";
        private const string LAW_DOMAIN_NAME = "Akten";

        private IList<DomainInformation> domains;
        private IList<DomainInformation> lawDomains;

        /// <summary>
        /// No fallback entry maps to the law category, so law-address support is false for every
        /// domain while the fallback is in use.
        /// </summary>
        private readonly IList<DomainInformation> FALLBACK_DOMAINS = new List<DomainInformation>
        {
            new() {Name = "Mandanten", DomainName = "Mandanten"},
            new() {Name = "Kanzlei", DomainName = "Mandanten"},
            new() {Name = "WP", DomainName = "Mandanten"},
            new() {Name = "Wirtschaftsprüfer", DomainName = "Mandanten"},
            new() {Name = "Wirtschaftsprüfung", DomainName = "Mandanten"}
        }.AsReadOnly();

        /// <summary>
        /// The background fetch; lookups wait for it, so they never read the list before it is set.
        /// </summary>
        private readonly Task initTask;

        public DomainsService(TorderelConnectionFactory connectionFactory)
        {
            // Task.Run keeps the constructor from blocking on the network. Errors from the fetch
            // are caught inside InitCache, so later waits on initTask do not surface them.
            initTask = Task.Run(() => InitCache(connectionFactory));
        }

        /// <summary>
        /// Each access creates a new instance; with a null factory, InitCache sets the fallback at
        /// once without contacting the server.
        /// </summary>
        public static DomainsService OfflineDomainsService => new(null);

        private void InitCache(TorderelConnectionFactory connectionFactory)
        {
            if (connectionFactory == null)
            {
                domains = FALLBACK_DOMAINS;
                return;
            }

            log.Info("Checking available domains");
            lock (lockHelper)
            {
                try
                {
                    var domainsApi = new DomainsApi(connectionFactory);
                    // A null response also ends in the fallback, because reading Count then throws
                    // inside the try.
                    domains = domainsApi.GetDomainInformation();
                    log.Info(domains.Count + " domains fetched successfully");
                    foreach (var domain in domains)
                    {
                        log.Debug(domain.Name + " => " + domain.DomainName);
                        // One incomplete entry discards the entire fetched list, not only that
                        // entry.
                        if (string.IsNullOrEmpty(domain.Name) || string.IsNullOrEmpty(domain.DomainName))
                        {
                            log.Warn("Received empty domain information: " + domain.Name + " => " + domain.DomainName +
                                     ". Loading default values.");
                            domains = FALLBACK_DOMAINS;
                            break;
                        }
                    }

                    return;
                }
                catch (Exception ex)
                {
                    log.Warn("Domains fetching failed - falling back to default", ex);
                    domains = FALLBACK_DOMAINS;
                }
            }
        }

        public bool ClientAddressesSupported(DocumentInfo documentInfo)
        {
            return ClientAddressesSupported(documentInfo?.DomainName);
        }

        public bool LawAddressesSupported(DocumentInfo documentInfo)
        {
            return LawAddressesSupported(documentInfo?.DomainName);
        }

        public bool LawAddressesSupported(string domainName)
        {
            // Null or empty names return false before the wait, so they never block on the fetch.
            if (string.IsNullOrEmpty(domainName))
            {
                return false;
            }

            // Waits for the fetch to finish before the list is read.
            initTask.Wait();

            // Name matching is exact and case-sensitive, and the first match wins. With the
            // fallback list, Kanzlei finds Mandanten, so client support is true and law support
            // false.
            var matchingDomain = domains.Where(d => d.Name == domainName).FirstOrDefault();
            if (matchingDomain != null && string.Equals(matchingDomain.DomainName, LAW_DOMAIN_NAME))
            {
                log.Debug(domainName + " is supported");
                return true;
            }

            log.Debug(domainName + " is not supported");
            return false;
        }

        public bool ClientAddressesSupported(string domainName)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                return false;
            }

            // Waits for the fetch to finish before the list is read.
            initTask.Wait();

            var matchingDomain = domains.Where(d => d.Name == domainName).FirstOrDefault();
            if (matchingDomain != null && string.Equals(matchingDomain.DomainName, CLIENT_DOMAIN_NAME))
            {
                log.Debug(domainName + " is supported");
                return true;
            }

            log.Debug(domainName + " is not supported");
            return false;
        }

        public bool OrderManagementSupported(DocumentInfo documentInfo)
        {
            return OrderManagementSupported(documentInfo?.DomainName);
        }

        public bool OrderManagementSupported(string domainName)
        {
            return ClientAddressesSupported(domainName);
        }
    }
}
