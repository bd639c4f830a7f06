/*
 * Gathers the people to contact for a client or an order from the Torderel connector and returns
 * them as AddressInformation lists. CollectAddressesForClient runs four collectors in parallel:
 * the client's own relationships, the institution's responsible employees, the organization's
 * employees and custom addressees. It then merges duplicates and joins the four lists. The client,
 * institution and organization collectors each guard their work with a static per-key lock object
 * and keep the result in a file cache for a set number of minutes, so concurrent or repeated calls
 * for the same key reuse one lookup. CollectAddressesForOrder is separate and uncached; it
 * resolves the responsible employees named on a single order.
 */
using DE.Zalritec.Torderel.CommonLib.Settings;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TorderelLib.Model;
using DE.Zalritec.Torderel.TorderelLib.Model.OrderManagement;
using DE.Zalritec.Torderel.TorderelLib.Models;
using TorderelConnectorService.Torderel;
using TorderelConnectorService.Model;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Text.Json;
using System.Threading.Tasks;

namespace TorderelConnectorService
{
    /// <summary>
    /// Builds address lists from connector data; its cache and lock map are used by calls that run
    /// in parallel.
    /// </summary>
    public class TorderelDataExtractor
    {

        private static readonly ILog log = LogManager.GetLogger(typeof(TorderelDataExtractor));

        /// <summary>
        /// Every lookup of clients, employees, addressees, relationships and orders goes through
        /// this connector.
        /// </summary>
        private readonly TorderelConnector torderelConnector;
        /// <summary>
        /// Read only after a cache miss in CollectOrganizationInformation, so a cached organization
        /// list is still returned after this flag is switched off.
        /// </summary>
        public bool EnableOrganizationExtraction { get; set; }

        /// <summary>
        /// When false, the establishment id is replaced by null before employees are queried for
        /// the organization.
        /// </summary>
        public bool IncludeBranchInOrganization { get; set; }

        /// <summary>
        /// File-based cache from the FileCache library, stored under PathNames.CacheDirForDocs and
        /// shared by the three cached collectors.
        /// </summary>
        private readonly FileCache cache;
        /// <summary>
        /// Always at least 1, because the constructor replaces smaller values with 5.
        /// </summary>
        private readonly int cacheDuration; //minutes

        /// <summary>
        /// Only type _1 is listed, so ProcessClientRelationships drops any relationship whose type
        /// is set to another value; relationships with no type pass through.
        /// </summary>
        private static readonly DE.Zalritec.Torderel.TorderelLib.Model.Relationship.IsAddresseeTypeEnum[] SUPPORTED_ADDRESSEE_TYPES =
            new DE.Zalritec.Torderel.TorderelLib.Model.Relationship.IsAddresseeTypeEnum[] { DE.Zalritec.Torderel.TorderelLib.Model.Relationship.IsAddresseeTypeEnum._1 };

        /// <summary>
        /// Static, so every instance shares one lock object per cache key; the keys are the same
        /// strings used for the cache entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> lockHelper = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Reading .Value on the nullable settings throws InvalidOperationException if any of the
        /// three settings has no value.
        /// </summary>
        public TorderelDataExtractor(TorderelConnector torderelConnector, SettingsModel settings)
        {
            this.torderelConnector = torderelConnector;
            this.EnableOrganizationExtraction = settings.EnableOrganizationExtraction.Value;
            this.IncludeBranchInOrganization = settings.IncludeBranchInOrganization.Value;

            // AccessTimeout bounds how long a cache read or write waits for access to a cache
            // file.
            cache = new FileCache(PathNames.CacheDirForDocs, false, TimeSpan.FromMinutes(0));
            cache.AccessTimeout = TimeSpan.FromSeconds(5);
            cache.DefaultPolicy = new CacheItemPolicy();

            var cacheDur = settings.TorderelCacheDurationMinutes.Value;
            // Example: a configured duration of 0 or -3 logs a warning and the cache uses 5
            // minutes instead.
            if (cacheDur < 1)
            {
                // invalid value present
                log.Warn("unsupported cache-duration: " + cacheDur);
                cacheDur = 5; //force default
            }
            cacheDuration = cacheDur;
        }

        /// <summary>
        /// Sets an absolute expiry of now plus cacheDuration minutes, so an entry expires at that
        /// time no matter how often it is read.
        /// </summary>
        private void WriteToCache(string key, object value)
        {
            cache.Add(key, value, DateTimeOffset.Now.AddMinutes(cacheDuration));
        }

        /// <summary>
        /// Returns an empty list, not null, when the connector finds no client for the id;
        /// otherwise it delegates to CollectAddressesForClient.
        /// </summary>
        public IEnumerable<AddressInformation> CollectAddressesForClientId(string clientId, bool includePrivateEmailOfEmployees)
        {
            var desiredClient = torderelConnector.GetClientForUserId(clientId);
            if (desiredClient == null)
            {
                log.Info($"Client not found by client uid {clientId}");
                return new List<AddressInformation>();
            }
            return CollectAddressesForClient(desiredClient, includePrivateEmailOfEmployees);
        }

        /// <summary>
        /// Joins the results in a fixed order: merged client entries, merged institution entries,
        /// custom addressees, then organization entries that are not already covered.
        /// </summary>
        public IEnumerable<AddressInformation> CollectAddressesForClient(ModelClient client, bool includePrivateEmailOfEmployees)
        {
            IEnumerable<AddressInformation> clientInformation = new List<AddressInformation>();
            IEnumerable<AddressInformation> institutionInformation = new List<AddressInformation>();
            IEnumerable<AddressInformation> organizationInformation = new List<AddressInformation>();
            IEnumerable<AddressInformation> customInformation = new List<AddressInformation>();
            // The four collectors run at the same time; Parallel.Invoke waits for all of them, and
            // an exception in any one surfaces as an AggregateException after the others finish.
            Parallel.Invoke(
                () => { clientInformation = CollectClientInformation(client); },
                () => { institutionInformation = CollectInstitutionInformation(client, includePrivateEmailOfEmployees); },
                () => { organizationInformation = CollectOrganizationInformation(client, includePrivateEmailOfEmployees); },
                () => { customInformation = GetCustomAddressees(); }
            );
            var result = new List<AddressInformation>();
            // Client entries are merged by the person id kept in Tag, so someone who is both the
            // client and a related person shows up once with all their roles.
            clientInformation = MergeDuplicates(clientInformation, ai => ai?.Tag as string);
            // Institution entries are merged by EmployeeId; entries without one are kept unmerged.
            institutionInformation = MergeDuplicates(institutionInformation, (ai) => ai?.EmployeeId);

            result.AddRange(clientInformation);
            result.AddRange(institutionInformation);
            result.AddRange(customInformation);

            // An organization entry is skipped when an institution entry already has the same
            // EmployeeId, so the institution entry and its responsibility roles take precedence;
            // entries without an EmployeeId are always added.
            foreach (var addr in organizationInformation)
            {
                if (string.IsNullOrEmpty(addr?.EmployeeId))
                {
                    result.Add(addr);
                    continue;
                }

                if (!institutionInformation.Any((addr2) => addr.EmployeeId == addr2.EmployeeId))
                {
                    result.Add(addr);
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the first entry for each key and passes the Roles of every later entry with the
        /// same key to that first entry's AddResponsibilities, which changes the kept object in
        /// place. Example: entries A(key "p1"), B(key "p1") and C(no key) give [A, C], with B's
        /// roles handed to A. A null source is returned unchanged.
        /// </summary>
        public static IEnumerable<AddressInformation> MergeDuplicates(IEnumerable<AddressInformation> source, Func<AddressInformation, string> informationAccessor)
        {
            if (source == null) { return source;  }
            var target = new List<AddressInformation>();
            foreach (var addr in source)
            {
                // An empty or null key means the entry cannot be matched, so it is always kept as
                // it is.
                var comparison = informationAccessor(addr);
                if (string.IsNullOrEmpty(comparison))
                {
                    //kein Kriterium, Verstoß wird nicht gemerged
                    target.Add(addr);
                    continue;
                }

                // A linear search over the kept entries, so the merge grows quadratically with the
                // number of distinct keys.
                var existingItem = target.Find((ai) => comparison.Equals(informationAccessor(ai)));
                if (existingItem == null)
                {
                    target.Add(addr);
                    continue;
                }
                else
                {
                    existingItem.AddResponsibilities(addr.Roles);
                }
            }
            return target;
        }

        /// <summary>
        /// A new reader is created on each call and its result is not cached here.
        /// </summary>
        private IEnumerable<AddressInformation> GetCustomAddressees()
        {
            var customAddresseeReader = new TorderelConnectorService.Torderel.CustomAddresseesReader();
            return customAddresseeReader.GetCustomAddressees();
        }

        /// <summary>
        /// Returns one entry per filled responsible field on the order, in a fixed order. An
        /// employee named in two fields gets two separate entries, because this list is not merged.
        /// A missing order id or year, or an order the connector does not find, gives an empty
        /// list.
        /// </summary>
        internal List<AddressInformation> CollectAddressesForOrder(string orderId, string orderYear)
        {
            var listAdrInfo = new List<AddressInformation>();
            log.Debug($"CollectAddressesForOrder({orderId}, {orderYear})");
            if (string.IsNullOrEmpty(orderId) || string.IsNullOrEmpty(orderYear))
            {
                log.Info($"no order data present - skipping extraction");
                return listAdrInfo;
            }

            log.Debug($"Collecting addresses for order {orderId} and year {orderYear}");
            var order = torderelConnector.GetOrder(orderId, orderYear);
            if (order == null)
            {
                return listAdrInfo;
            }


            // Local function that appends to the enclosing listAdrInfo and reads orderId and
            // orderYear for its log messages.
            void extractData(string id, string role)
            {
                if (string.IsNullOrEmpty(id)) { return;  }

                // This id is logged as invalid and skipped before any employee lookup.
                if ("00000000-0000-0000-0000-000000000000" == id)
                {
                    log.Warn($"Found invalid employee id {id} on order {orderId}/{orderYear}");
                    return;
                }
                var employee = torderelConnector.GetEmployee(id);
                // An id that points to an unknown employee is logged and skipped, as for the
                // institution's responsibilities.
                if (employee == null)
                {
                    log.Warn($"no employee for {id}");
                    return;
                }
                var addressee = torderelConnector.GetAddresseeForNaturalPerson(employee.NaturalPersonId);
                // EmployeeId is set here so that callers can match this entry against other
                // employee entries.
                var ai = new AddressInformation(DE.Zalritec.Torderel.TorderelLib.Models.AddressScope.ORDER_MANAGEMENT, addressee, true) { EmployeeId = employee.Id };
                if (!string.IsNullOrEmpty(employee.Email))
                {
                    // The employee's own address is put at index 0, so it comes before any address
                    // taken from the addressee.
                    ai.MailAddresses.Insert(0, employee.Email);
                }
                ai.Roles.Add(role);
                listAdrInfo.Add(ai);
            }

            // The order of these calls decides the order of the entries: responsible 1,
            // responsible 2, client responsibility, partner.
            extractData(order.ResponsibleId1, "Auftragsverantwortlicher 1");
            extractData(order.ResponsibleId2, "Auftragsverantwortlicher 2");
            extractData(order.ClientResponsibleId, "Mandatsverantwortung");
            extractData(order.PartnerId, "Partner");
            return listAdrInfo;
        }

        /// <summary>
        /// Lists the employees of the client's organization, and of its establishment if enabled,
        /// as entries with the INSTITUTION scope and the organization name as their role.
        /// </summary>
        private IEnumerable<AddressInformation> CollectOrganizationInformation(ModelClient client, bool includePrivateEmail)
        {
            log.Debug("CollectOrganizationInformation(ModelClient client, " + includePrivateEmail + ")");
            // includePrivateEmail is part of the key, so the lists with and without private mail
            // are cached and locked separately.
            var cacheKey = "organization-info-" + client.Id + "-" + includePrivateEmail;
            if (!lockHelper.ContainsKey(cacheKey))
            {
                lockHelper.TryAdd(cacheKey, new object());
            }

            // The lock is taken before the cache is read, so a second caller for the same key
            // waits and then gets the cached list instead of querying the connector again.
            lock (lockHelper[cacheKey])
            {
                var result = cache[cacheKey] as List<AddressInformation>;
                if (result != null)
                {
                    return result;
                }

                result = new List<AddressInformation>();

                // This early return does not write to the cache, so while the flag is off every
                // call returns a new empty list.
                if (!this.EnableOrganizationExtraction)
                {
                    //Auslagerung der Organisationsinformation notwendig,
                    //da ca. 7fache Laufzeit bei Abfrage für KN-Auskunft
                    return result;
                }

                string organizationId = client.OrganizationId;
                string establishmentId = client.EstablishmentId;
                if (!IncludeBranchInOrganization) { establishmentId = null; }
                log.Debug($"organizationId: '{organizationId}', establishmentId: '{establishmentId}'");

                if (organizationId != null)
                {
                    log.Info($"Determining employees for organization {organizationId} and establishment {establishmentId}");
                    var employees = torderelConnector.GetEmployeesForOrganization(organizationId, establishmentId);

                    foreach (var employee in employees)
                    {
                        // Employees whose Status is not _2 are skipped, and so are employees whose
                        // addressee Status is not _2.
                        if (employee.Status != DE.Zalritec.Torderel.TorderelLib.Model.Employee.StatusEnum._2)
                        {
                            log.Debug($"employee {employee.Id} is not active");
                            continue;
                        }

                        var addressee = torderelConnector.GetAddresseeForNaturalPerson(employee.NaturalPersonId);
                        if (addressee.Status != DE.Zalritec.Torderel.TorderelLib.Model.Addressee.StatusEnum._2)
                        {
                            log.Debug($"person {addressee.Id} is not active");
                            continue;
                        }

                        var addressInformation = new DE.Zalritec.Torderel.TorderelLib.Models.AddressInformation(employee, addressee,
                            new List<string>(), DE.Zalritec.Torderel.TorderelLib.Models.AddressScope.INSTITUTION, includePrivateEmail);
                        // The role text joins the organization name and the establishment short
                        // name. Example: "Nord" and "HH" give "Nord / HH"; no name and "HH" give
                        // "HH"; "Nord" with no establishment gives "Nord"; if both are missing, an
                        // empty role is added.
                        var desc = (employee.OrganizationName ?? "");
                        if (!string.IsNullOrEmpty(employee.EstablishmentShortName))
                        {
                            // Verantwortlichkeitsbereich bei Organisationsinformation aktuell nicht über Torderel API ermittelbar ->
                            // Rolle(n) der Person auf die zugehörige Organisation mappen
                            if (string.IsNullOrEmpty(desc))
                            {
                                desc = employee.EstablishmentShortName;
                            }
                            else
                            {
                                desc += " / " + employee.EstablishmentShortName;
                            }
                        }

                        // An empty list of roles went to the constructor, so this single text is
                        // the entry's only role.
                        addressInformation.Roles.Add(desc);
                        result.Add(addressInformation);
                    }
                }
                log.Debug("CollectOrganizationInformation => " + (result?.Count));

                //Cache result
                cacheKey = "organization-info-" + client.Id + "-" + includePrivateEmail;
                WriteToCache(cacheKey, result);
                return result;
            }
        }

        /// <summary>
        /// Turns the client's responsibility records into one entry per responsible employee,
        /// carrying all of that employee's area names as roles.
        /// </summary>
        private List<AddressInformation> CollectInstitutionInformation(ModelClient client, bool includePrivateEmail)
        {
            log.Debug("CollectInstitutionInformation(...)");
            var cacheKey = "institution-info-" + client.Id + "-" + includePrivateEmail;
            if (!lockHelper.ContainsKey(cacheKey))
            {
                lockHelper.TryAdd(cacheKey, new object());
            }
            lock (lockHelper[cacheKey])
            {
                var result = cache[cacheKey] as List<AddressInformation>;
                if (result != null)
                {
                    return result;
                }

                result = new List<AddressInformation>();

                // Deferred query: the connector call and the grouping run only when the foreach
                // below iterates, still inside the lock. Example: rows (E1, "Lohn"), (E1, "Fibu"),
                // (E2, "Lohn") give E1 with [Lohn, Fibu] and E2 with [Lohn].
                var responsibilities = from r in torderelConnector.GetResponsibilitiesForClientId(client.Id)
                                       group r by r.EmployeeId into g
                                       select new AreaResponsibilityModel
                                       {
                                           EmployeeId = g.Key,
                                           AreaOfResponsibilityNames =
                                               (from rr in g
                                                select rr.AreaOfResponsibilityName).ToList()
                                       };
                // Responsibilities whose employee cannot be loaded are logged and left out, so the
                // result can hold fewer entries than there are groups.
                foreach (var r in responsibilities)
                {
                    var employee = torderelConnector.GetEmployee(r.EmployeeId);
                    if (employee == null)
                    {
                        log.Warn($"no employee for {r.EmployeeId}");
                        continue;
                    }

                    var naturalPerson = torderelConnector.GetAddresseeForNaturalPerson(employee.NaturalPersonId);

                    var addressInformation = new DE.Zalritec.Torderel.TorderelLib.Models.AddressInformation(employee, naturalPerson,
                        r.AreaOfResponsibilityNames, 
                        DE.Zalritec.Torderel.TorderelLib.Models.AddressScope.INSTITUTION, includePrivateEmail) { EmployeeId = employee.Id };
                    if (!string.IsNullOrEmpty(employee.Email))
                    {
                        // The employee address is inserted first, as in CollectAddressesForOrder.
                        addressInformation.MailAddresses.Insert(0, employee.Email);
                    }
                    result.Add(addressInformation);
                }

                log.Debug("CollectInstitutionInformation => " + (result?.Count));

                //Cache result
                cacheKey = "institution-info-" + client.Id + "-" + includePrivateEmail;
                WriteToCache(cacheKey, result);
                return result;
            }
        }

        /// <summary>
        /// Collects the client itself, the people related to its natural and legal person, and the
        /// people related to legal persons linked to it one level down. All of these get the CLIENT
        /// scope.
        /// </summary>
        private IEnumerable<AddressInformation> CollectClientInformation(ModelClient client)
        {
            var cacheKey = "client-info-" + client.Id;
            if(!lockHelper.ContainsKey(cacheKey))
            {
                lockHelper.TryAdd(cacheKey, new object());
            }

            lock (lockHelper[cacheKey])
            {
                var result = cache[cacheKey] as List<AddressInformation>;
                if (result != null)
                {
                    return result;
                }

                log.Debug("CollectClientInformation(...)");
                result = new List<AddressInformation>();

                //Client
                log.Debug("client.NaturalPersonId: " + client.NaturalPersonId);
                if (client.NaturalPersonId != null)
                {
                    var naturalPerson = torderelConnector.GetAddresseeForNaturalPerson(client.NaturalPersonId);
                    var addrInfo = new AddressInformation(AddressScope.CLIENT, naturalPerson, true);
                    addrInfo.Roles.Add("Mandant");
                    // The Tag holds the natural person id, the same kind of value
                    // ProcessClientRelationships stores, so MergeDuplicates can join this entry
                    // with relationship entries for the same person.
                    addrInfo.Tag = client.NaturalPersonId;
                    result.Add(addrInfo);
                }


                // This is called even when NaturalPersonId is null; ProcessClientRelationships
                // turns a null relationship list into an empty result.
                var relationships = torderelConnector.GetRelationsForNaturalPersonId(client.NaturalPersonId);
                result.AddRange(ProcessClientRelationships(relationships, AddressScope.CLIENT));


                var legalRelationships = torderelConnector.GetRelationsForLegalPersonId(client.LegalPersonId);
                result.AddRange(ProcessClientRelationships(legalRelationships, AddressScope.CLIENT));

                // Relationships of type _2 are filtered out by ProcessClientRelationships above;
                // here they are followed one level deeper, and the people found are labelled with
                // the linked legal person's display name.
                if (legalRelationships != null)
                {
                    foreach (var rel in legalRelationships)
                    {
                        if (rel.IsAddresseeType == DE.Zalritec.Torderel.TorderelLib.Model.Relationship.IsAddresseeTypeEnum._2)
                        {
                            log.Debug("Found legal-person " + rel.IsAddresseeId);
                            var subLegalRelationships = torderelConnector.GetRelationsForLegalPersonId(rel.IsAddresseeId);
                            var addInfos = ProcessClientRelationships(subLegalRelationships, AddressScope.CLIENT);
                            foreach (var ai in addInfos)
                            {
                                // This only sets the display name on the new entries; the nested
                                // legal person's own relationships of type _2 are not followed
                                // further.
                                ai.AdditionalCompanyInformation = rel.IsAddresseeDisplayName;
                            }
                            result.AddRange(addInfos);
                        }
                    }
                }
                log.Debug("CollectClientInformation => " + (result?.Count));

                //Cache result
                cacheKey = "client-info-" + client.Id;
                WriteToCache(cacheKey, result);
                return result;
            }
        }

        /// <summary>
        /// Groups relationships by addressee: after sorting, all rows for one IsAddresseeId are
        /// adjacent and become a single entry whose roles are the relationship names. Example: (p2,
        /// "GF"), (p1, "Steuerberater"), (p2, "Gesellschafter") give p1 with [Steuerberater] and p2
        /// with [GF, Gesellschafter].
        /// </summary>
        private IEnumerable<AddressInformation> ProcessClientRelationships(List<DE.Zalritec.Torderel.TorderelLib.Model.Relationship> relationships, DE.Zalritec.Torderel.TorderelLib.Models.AddressScope addressScope)
        {
            var result = new List<AddressInformation>();
            if (relationships != null)
            {
                AddressInformation addrInfo = null;
                // LINQ orderby is a stable sort, so rows for the same addressee keep their
                // original order and so do their roles.
                relationships = (from r in relationships
                                 orderby r.IsAddresseeId
                                 select r).ToList();
                foreach (var rel in relationships)
                {
                    if (rel.IsAddresseeType.HasValue)
                    {
                        if (!SUPPORTED_ADDRESSEE_TYPES.Contains(rel.IsAddresseeType.Value)) continue;
                    }

                    // On the first row addrInfo is null, so the comparison fails and the first
                    // entry is started; after that, a new entry starts each time the id differs
                    // from the current entry's Tag.
                    if (!rel.IsAddresseeId.Equals(addrInfo?.Tag))
                    {
                        //Neue Adresse
                        if (addrInfo != null) { result.Add(addrInfo);  }

                        var addressee = torderelConnector.GetAddresseeForNaturalPerson(rel.IsAddresseeId);
                        addrInfo = new AddressInformation(addressScope, addressee, true) { Tag = rel.IsAddresseeId};
                    }
                    // Filtered rows never get here, so they neither add a role nor start a new
                    // entry.
                    addrInfo.Roles.Add(rel.Name);
                }

                // abschließendes hinzufügen ab letzter neuer Adresse
                if (addrInfo != null) { result.Add(addrInfo); }
            }

            // The entry still open after the loop is added just before this line; without that
            // step the last addressee in sorted order would be lost.
            return result;
        }
    }
}
