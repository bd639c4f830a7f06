/*
 * Builds recipient lists of AddressInformation for an order, a client or a law file, pulling raw
 * data through TorderelConnector and TorderelDataExtractor. The order and law file paths fold
 * duplicate entries together. Addresses that reach PostProcess lose excluded relations, get
 * normalized phone numbers and mail addresses, and are sorted. The order management and law file
 * switches are copied from settings once in the constructor, while the excluded relations and the
 * other-parties switch are read from settings on every call. PopulateDefaultSignatureOptions
 * stands apart and gives each mail address of a model the full, ordered list of signature options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DE.Zalritec.Torderel.CommonLib.Normalization;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.TorderelLib.Model;
using DE.Zalritec.Torderel.TorderelLib.Model.Law;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using TorderelConnectorService.Torderel;
using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Models;

namespace TorderelConnectorService;

/// <summary>
/// This class reads the data from the Torderel connection to build a list of recipients.
/// </summary>
public class TorderelAddressesReader
{
    private readonly TorderelConnector torderelConnector;

    private readonly TorderelDataExtractor torderelDataExtractor;

    private readonly bool enableOrderManagementExtraction;

    private readonly bool enableLawFileExtraction;

    private readonly DomainsService domainsService;

    private readonly SettingsModel settings;

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TorderelAddressesReader));

    private const string DefaultClientName = "";

    /// <summary>
    /// Holds every SignatureOption value, ordered once by SignatureOptionComparer.
    /// PopulateDefaultSignatureOptions hands out copies, so per-address lists can be changed
    /// without touching this shared list.
    /// </summary>
    private static readonly List<SignatureOption> CachedSignatureOptions = 
        ((SignatureOption[])Enum.GetValues(typeof(SignatureOption)))
            .OrderBy(x => x, new SignatureOptionComparer())
            .ToList();

    public TorderelAddressesReader(
        TorderelConnector torderelConnector,
        TorderelDataExtractor torderelDataExtractor,
        DomainsService domainsService,
        SettingsModel settings)
    {
        this.torderelConnector = torderelConnector;
        this.torderelDataExtractor = torderelDataExtractor;
        this.domainsService = domainsService;
        // Copied once, so changes to these two switches in settings after construction do not
        // reach this instance.
        enableOrderManagementExtraction = settings.EnableOrderManagementExtraction.Value;
        this.settings = settings;
        enableLawFileExtraction = settings.EnableLawExtraction.Value;
    }

    /// <summary>
    /// Reads all adressees for a given order.
    /// If order management is enabled, reads the order management responsibilities and builds a list of addressees
    /// otherwise returns an empty list.
    /// </summary>
    /// <param name="documentInfo">The order information.</param>
    /// <returns>A list of addressees for the order.</returns>
    public List<AddressInformation> GetAddressesForOrder(DocumentInfo documentInfo)
    {
        List<AddressInformation> result = new();
        // Without both the switch and domain support, the empty list is returned and PostProcess
        // is not run.
        if (enableOrderManagementExtraction && domainsService.OrderManagementSupported(documentInfo))
        {
            log.Info($"Extracting order management responsibilities");
            var collectedAddresses = torderelDataExtractor.CollectAddressesForOrder(documentInfo.OrderId, documentInfo.OrderYear);
            // A null result from the extractor also yields an empty list.
            if (collectedAddresses != null)
            {
                List<AddressInformation> mergedAddresses = new();
                foreach (AddressInformation item in collectedAddresses)
                {
                    // Folds entries for the same employee into the first one seen. For example,
                    // two items with EmployeeId E1 and roles [Partner] and [Sachbearbeiter] leave
                    // one entry, and the second role list is passed to AddResponsibilities on it.
                    AddressInformation? foundAddress = mergedAddresses.Find(ai => ai.EmployeeId == item.EmployeeId);
                    if (foundAddress == null)
                    {
                        mergedAddresses.Add(item);
                    }
                    else
                    {
                        foundAddress.AddResponsibilities(item.Roles);
                    }
                }

                result.AddRange(mergedAddresses);
                // PostProcess returns a new sorted list, so result must be reassigned.
                result = PostProcess(result);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns null when the connector finds no addressee or the addressee is not a natural person,
    /// so callers must check for null. An empty responsibility adds no role.
    /// </summary>
    private AddressInformation GetAddressee(string addresseeId, AddressScope addressScope, string responsibility)
    {
        var addressee = torderelConnector.GetAddresseeForAddresseeId(addresseeId);
        if (addressee == null)
        {
            log.Debug($"No addressee found for addressee id {addresseeId}");
            return null;
        }

        if (addressee.Type != Addressee.TypeEnum.NatuerlichePersonEnum)
        {
            // natural person required (or: at least Torderel thinks so)
            log.Debug($"Addressee with id {addresseeId} is not a natural person");
            return null;
        }

        AddressInformation addressInformation = new(addressScope, addressee, true);
        addressInformation.Fill(addressee, true);

        if (!string.IsNullOrEmpty(responsibility))
        {
            addressInformation.AddResponsibilities(new List<string> { responsibility });
        }

        return addressInformation;
    }


    /// <summary>
    /// Collects the addresses by the organization referenced in the document info and removes duplicate relations.
    /// </summary>
    /// <param name="documentInfo">the document information including the clientId of the customer</param>
    /// <returns>a list of collected addresses</returns>
    public List<AddressInformation> GetByOrganizationAndAddressees(DocumentInfo documentInfo)
    {
        log.Debug($"{nameof(GetByOrganizationAndAddressees)}(...)");
        var clientId = documentInfo.ClientId;
        // Fixed to false on this path and passed through to the extractor.
        var includeDirectParties = false;

        List<AddressInformation> collectedAddresses = new();

        if (documentInfo.IsClientAddressesSupported)
        {
            collectedAddresses.AddRange(torderelDataExtractor.CollectAddressesForClientId(
                clientId, includeDirectParties));

            // PostProcess runs this filter again below. With the same settings, that second pass
            // finds nothing more to remove.
            RemoveUnwantedRelations(collectedAddresses);
        }
        else
        {
            log.Info($"Client addresses are not supported for domain {documentInfo.DomainName}");
        }

        // Runs even when client addresses are unsupported, in which case an empty list comes back.
        collectedAddresses = PostProcess(collectedAddresses);

        return collectedAddresses;
    }

    /// <summary>
    /// Removes addresses with unwanted relations from the given list of addresses.
    /// </summary>
    /// <param name="collectedAddresses">The list of addresses to filter.</param>
    private void RemoveUnwantedRelations(List<AddressInformation> collectedAddresses)
    {
        log.Debug($"{nameof(RemoveUnwantedRelations)}(...)");
        // optional filtering of addressees that are in a relation
        // which is configured to be filtered out
        List<string> relationsToFilter = settings.ExcludedTorderelRelations;
        // With no excluded relations configured, the list is left as is, including entries that
        // have no roles at all. Such entries are only dropped when a filter is configured.
        if (relationsToFilter?.Any() != true)
        {
            return;
        }

        // remove unwanted relations from every AddressInformation
        collectedAddresses
            .ForEach(addr => addr.Roles
                .RemoveAll(rle => relationsToFilter.Contains(rle, StringComparer.OrdinalIgnoreCase)));

        // remove remaining addresses with no relations
        collectedAddresses.RemoveAll(ai => ai.Roles.Count == 0);
    }

    public void PopulateDefaultSignatureOptions(AddresseeModel addresseeModel)
    {
        // Replaces any existing map. Null and empty mail addresses are skipped, and spellings that
        // differ only in case count once, with the first spelling becoming the key, so
        // ToDictionary cannot hit a duplicate key. Each key gets its own copy of the cached
        // options.
        addresseeModel.SignatureOptionsByEmail = addresseeModel.MailAddresses
            .Where(email => !String.IsNullOrEmpty(email))
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .ToDictionary(
                email => email,
                email => new List<SignatureOption>(CachedSignatureOptions)
            );
    }

    public List<AddressInformation> PostProcess(List<AddressInformation> collectedAddresses)
    {
        log.Debug($"{nameof(PostProcess)}(...)");
        // Relation filtering and cleaning change the given list in place. Sort then returns a new
        // list, and that new list is the one callers must use.
        RemoveUnwantedRelations(collectedAddresses);
        CleanContactData(collectedAddresses);
        return Sort(collectedAddresses);
    }

    private void CleanContactData(List<AddressInformation> collectedAddresses)
    {
        log.Debug($"{nameof(CleanContactData)}(...)");
        foreach (var ai in collectedAddresses)
        {
            // Numbers that the normalizer turns into null are removed by the Where; the ! only
            // quiets the compiler. The remaining numbers are deduplicated ignoring case, so two
            // inputs normalizing to the same string leave one entry. A null list stays null.
            ai.PhoneNumbers = ai.PhoneNumbers?
                .Select(phone => PhonenumberNormalizer.Normalize(phone)!)
                .Where(x => x != null)
                .Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

            // Keeps only the addresses that Tools.IsValidEmail accepts, once each regardless of
            // case. A null list stays null.
            ai.MailAddresses = ai.MailAddresses?
                .Where(x => Tools.IsValidEmail(x))
                .Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
        }
    }

    /// <summary>
    /// Sorts the given list of AddressInformation objects by AddressScope, Surname, and FirstName.
    /// </summary>
    /// <param name="collectedAddresses">The list of AddressInformation objects to be sorted.</param>
    /// <returns>The sorted list of AddressInformation objects.</returns>
    public static List<AddressInformation> Sort(List<AddressInformation> collectedAddresses)
    {
        // OrderBy leaves the given list untouched and is stable, so entries with equal scope,
        // surname and first name keep their input order. Null surnames sort before any other
        // value.
        collectedAddresses = collectedAddresses.OrderBy(addr => addr.AddressScope).ThenBy(addr => addr.Surname)
            .ThenBy(addr => addr.FirstName).ToList();
        return collectedAddresses;
    }

    public List<AddressInformation> GetAddressesForLawFile(DocumentInfo documentInfo)
    {
        List<AddressInformation> collectedAddresses = new();

        // When disabled, returns an empty list before any connector call.
        if (!enableLawFileExtraction)
        {
            log.Info("Law file extraction is disabled");
            return collectedAddresses;
        }

        var lawFile = torderelConnector.GetLawFile(documentInfo.ClientId);

        // A client with no law file ends here with an empty list.
        if (lawFile == null)
        {
            log.Info("No law file found for client " + documentInfo.ClientId);
            return collectedAddresses;
        }

        var lawParties = lawFile != null ? torderelConnector.GetLawParties(documentInfo.ClientId) : null;

        List<AddressInformation> directAddresses = new();
        directAddresses.AddRange(GetCaseHandlerAddressesForLawFile(lawFile));
        directAddresses.AddRange(GetPartnerAddressesForLawFile(lawFile));

        // Case handlers and the partner are grouped by EmployeeId through MergeDuplicates before
        // any party addresses are added.
        collectedAddresses.AddRange(TorderelDataExtractor.MergeDuplicates(
            directAddresses, x => x.EmployeeId));

        // This return skips PostProcess, so when the law file has no parties the internal
        // addresses come back without relation filtering, contact cleanup or sorting.
        if (lawParties == null || lawParties.Count == 0)
        {
            log.Debug("No law parties found for law file of client " + documentInfo.ClientId);
            return collectedAddresses;
        }

        // parties with the role "Mandant" are the direct contact parties to the law firm
        List<AddressInformation> directAddressesFromLawParties =
            GetDirectLawPartyAddressesFromLawParties(lawParties);
        // Client parties and other parties are each merged by AddresseeId on their own. Entries
        // are not merged across the two groups here.
        collectedAddresses.AddRange(TorderelDataExtractor.MergeDuplicates(
            directAddressesFromLawParties, x => x.AddresseeId));

        // other law parties getting addresses from their addressee nested via indirect parties
        List<AddressInformation> addressesFromOtherLawParties =
            GetIndirectLawPartyAddressesFromLawParties(lawParties);
        collectedAddresses.AddRange(TorderelDataExtractor.MergeDuplicates(
            addressesFromOtherLawParties, x => x.AddresseeId));

        collectedAddresses = PostProcess(collectedAddresses);

        return collectedAddresses;
    }

    /// <summary>
    /// Builds one LAW_FILE_INTERNAL entry per case handler with the role Sachbearbeiter. Each entry
    /// comes from the employee record and the addressee of the employee's natural person. Handlers
    /// whose employee is not found are skipped with a warning.
    /// </summary>
    private List<AddressInformation> GetCaseHandlerAddressesForLawFile(File lawFile)
    {
        List<AddressInformation> collectedAddresses = new();

        if (lawFile?.CaseHandlers == null || lawFile.CaseHandlers.Count == 0)
        {
            log.Debug("No case handlers found for law file with id " + lawFile?.Id);
            return collectedAddresses;
        }

        foreach (var caseHandler in lawFile.CaseHandlers)
        {
            log.Debug("Processing case handler with employee id " + caseHandler.EmployeeId);
            var employee = torderelConnector.GetEmployee(caseHandler.EmployeeId);
            if (employee == null)
            {
                log.Warn("No employee found for case handler with employee id " + caseHandler.EmployeeId);
                continue;
            }

            var addressee = torderelConnector.GetAddresseeForNaturalPerson(employee.NaturalPersonId);
            AddressInformation addressInformation = new(AddressScope.LAW_FILE_INTERNAL, addressee, true);
            addressInformation.Fill(employee);
            addressInformation.AddResponsibilities(new List<string> { "Sachbearbeiter" });

            collectedAddresses.Add(addressInformation);
        }

        return collectedAddresses;
    }

    private List<AddressInformation> GetPartnerAddressesForLawFile(File lawFile)
    {
        List<AddressInformation> collectedAddresses = new();

        if (lawFile?.Partner == null)
        {
            log.Debug("No partner found for law file with id " + lawFile?.Id);
            return collectedAddresses;
        }

        log.Debug("Processing partner with id " + lawFile.Partner.Id);
        // The partner's Id serves as the employee id for the lookup.
        string employeeId = lawFile.Partner.Id;

        var employee = torderelConnector.GetEmployee(employeeId);
        if (employee != null)
        {
            var addressee = torderelConnector.GetAddresseeForNaturalPerson(employee.NaturalPersonId);
            AddressInformation addressInformation = new(AddressScope.LAW_FILE_INTERNAL, addressee, true);
            addressInformation.Fill(employee);
            addressInformation.AddResponsibilities(new List<string> { "Partner" });
            collectedAddresses.Add(addressInformation);
        }
        else
        {
            log.Warn("No employee found for partner with id " + lawFile.Partner.Id);
        }

        return collectedAddresses;
    }

    /// <summary>
    /// Flattens the addresses of each party, including its nested indirect parties, into one list
    /// under a single scope.
    /// </summary>
    private List<AddressInformation> GetAddressesFromLawParties(List<Party> lawParties, AddressScope scope)
    {
        List<AddressInformation> collectedAddresses = new();
        if (lawParties == null || lawParties.Count == 0)
        {
            log.Debug("No law parties found");
            return collectedAddresses;
        }

        foreach (Party lp in lawParties)
        {
            collectedAddresses.AddRange(GetAddressesFromLawParty(lp, scope));
        }

        return collectedAddresses;
    }

    /// <summary>
    /// Walks a party depth-first: its own addressee first, then each indirect party recursively
    /// with the same scope, each one using its own role name as responsibility. For example, party
    /// A with an addressee and indirect parties B (a natural person) and C (no AddresseeId) yields
    /// [A, B].
    /// </summary>
    private List<AddressInformation> GetAddressesFromLawParty(Party lawParty, AddressScope scope)
    {
        List<AddressInformation> collectedAddresses = new();

        if (lawParty == null)
        {
            return collectedAddresses;
        }

        log.Debug("Processing law party " + lawParty.Id + " | " + lawParty.PartyName);

        // adresses for party
        if (!string.IsNullOrEmpty(lawParty.AddresseeId))
        {
            // A missing role gives an empty string, which GetAddressee treats as no
            // responsibility.
            AddressInformation addressInformation =
                GetAddressee(
                    lawParty.AddresseeId,
                    scope,
                    lawParty?.PartyRole?.Name ?? "");

            if (addressInformation == null)
            {
                log.Debug("NO Addressee found for law party " + lawParty.Id + " | " + lawParty.PartyName);
            }
            else
            {
                log.Debug("Addressee found for law party " + lawParty.Id + " | " + lawParty.PartyName);
                collectedAddresses.Add(addressInformation);
            }
        }

        if (lawParty.IndirectParties == null)
        {
            log.Debug("No indirect parties found for law party with id " + lawParty.Id);
            return collectedAddresses;
        }

        // same for indirect parties
        foreach (Party indirectParty in lawParty.IndirectParties)
        {
            collectedAddresses.AddRange(
                GetAddressesFromLawParty(indirectParty, scope)
            );
        }

        return collectedAddresses;
    }

    private List<AddressInformation> GetDirectLawPartyAddressesFromLawParties(List<Party> lawParties)
    {
        if (lawParties == null || lawParties.Count == 0)
        {
            log.Debug("No law parties found for law file");
            return new List<AddressInformation>();
        }

        // Selects only parties whose role name is exactly Mandant, compared case-sensitively. Null
        // parties and parties without a role fall outside.
        List<Party> directLawParties =
            lawParties.Where(lp =>
                lp?.PartyRole?.Name == "Mandant")
                .ToList();

        List<AddressInformation> directAddressesFromLawParties = GetAddressesFromLawParties(
            directLawParties, AddressScope.LAW_FILE_PARTY);

        foreach (Party party in directLawParties)
        {
            if (!string.IsNullOrEmpty(party.ClientId))
            {
                // for this party we get the addresses by clientId
                var addressesFromLawParty = torderelDataExtractor.CollectAddressesForClientId(party.ClientId, false);
                log.Debug(addressesFromLawParty);
            }
        }

        return directAddressesFromLawParties;
    }

    private List<AddressInformation> GetIndirectLawPartyAddressesFromLawParties(List<Party> lawParties)
    {
        // Read from settings on every call, unlike the switches copied in the constructor.
        if (!settings.EnableLawExtractionForOtherParties.Value)
        {
            log.Debug("law party extraction disabled");
            return new List<AddressInformation>();
        }

        if (lawParties == null || lawParties.Count == 0)
        {
            log.Debug("No indirect law parties found for law file");
            return new List<AddressInformation>();
        }

        // Takes everything the direct selection leaves out, including parties without a role. Null
        // entries pass too, and GetAddressesFromLawParty returns nothing for them.
        List<Party> indirectLawParties =
            lawParties.Where(lp =>
                lp?.PartyRole?.Name != "Mandant")
                .ToList();

        // These entries carry both scope flags combined, and that combined value also decides
        // where they land in Sort.
        return GetAddressesFromLawParties(indirectLawParties,
            AddressScope.LAW_FILE_PARTY | AddressScope.LAW_FILE_INTERNAL);
    }
}
