/*
 * Holds the application's settings as properties, with attributes giving each setting's default
 * value, registry key, section and JSON name, and fills or overwrites those properties by
 * reflection over the attributes. A null value means "not set". SetDefaultValues fills every
 * property that is still null from its DefaultValue attribute, and uses the agent-service variant
 * when AgentServiceEnabled is true at that moment. The two Overwrite methods copy values by
 * property name from this instance onto a target. The second method also hands its Sections object
 * to the target and resets target values to null in sections whose flag is false, so that a later
 * SetDefaultValues call supplies the defaults there. The JSON attributes decide which settings are
 * serialized and under which key, independently of the registry key names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.CommonLib.Models;
using DE.Zalritec.Torderel.Configuration.Attributes;
using DE.Zalritec.Torderel.Configuration.Models;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using log4net;
using Newtonsoft.Json;

namespace DE.Zalritec.Torderel.Configuration {
    /// <summary>
    /// Nullable value types (bool?, int?, enum?) are used so that "not configured" can be told
    /// apart from false, zero or the first enum member; the default and reset logic below depends
    /// on that distinction.
    /// </summary>
    public class SettingsModel {
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingsModel));

        /// <summary>
        /// Holds the section flags that
        /// OverwriteWithPreconfiguredSettingsWithDefaultsForConfiguredSections reads by reflection.
        /// Each SectionPropertyName below is built with nameof on this type, so the attribute
        /// string always matches a property of Sections and the GetProperty lookup can find it. The
        /// initializer means a new model starts with a non-null Sections.
        /// </summary>
        [JsonIgnore]
        public Sections Sections { get; set; } = new Sections();

        /// <summary>
        /// Walks the property-to-default pairs from AttributeTools and writes a default only where
        /// the current value is null, so values that are already loaded are kept.
        /// AgentServiceEnabled is evaluated for every property, using the host and port as they are
        /// at that moment. Example: with AgentServiceHost "srv" and AgentServicePort "7228", a null
        /// AllowOverviewDeletion becomes false instead of true, and a null UpdateChannel becomes
        /// "Release-Agent-Service". If the host is still null, it only receives its default ""
        /// during this loop, and agent mode stays off.
        /// </summary>
        internal void SetDefaultValues() {
            log.Debug("SetDefaultValues()");
            foreach (var propertyDefault in AttributeTools.GetPropertiesAndDefaultValue<SettingsModel>()) {
                // A plain bool such as UploadNewIfDmsDocumentIsMissing boxes to a non-null object
                // here. DownloadVerificationReport starts as false. So if the lookup returns
                // either of them, neither is replaced unless it was first reset to null.
                var currentValue = propertyDefault.Key.GetValue(this);
                if (currentValue == null && propertyDefault.Key != null) {
                    log.Debug($"Setting default value for {propertyDefault.Key.Name}");
                    // A null ValueForAgentService means there is no separate agent default, so the
                    // ordinary value applies even in agent mode; in this class only UpdateChannel
                    // and AllowOverviewDeletion declare one.
                    if (AgentServiceEnabled && propertyDefault.Value.ValueForAgentService != null) {
                        propertyDefault.Key.SetValue(this, propertyDefault.Value.ValueForAgentService);
                    } else {
                        // The attribute value is written through PropertyInfo.SetValue, so it must
                        // be assignable to the property type; for example the int 1 boxes into
                        // int?. A DefaultValue(null) leaves the property null.
                        propertyDefault.Key.SetValue(this, propertyDefault.Value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Serialized under its own name; SetDefaultValues sets it to 1 when missing.
        /// </summary>
        [Documentation(hideComments: false)]
        [DefaultValue(1)]
        public int? SettingsVersion { get; set; }

        [JsonIgnore]
        [DefaultValue(true)]
        public bool? UpdateActive { get; set; }

        /// <summary>
        /// Its default depends on agent mode, as traced in SetDefaultValues. It sits in the Updates
        /// section together with AutomaticUpdateCheckEnabled, so when the Updates flag is false and
        /// the source has no value, the section-aware overwrite nulls both and the defaults come
        /// back.
        /// </summary>
        [JsonIgnore]
        [Registry("UpdateChannel", WriteToRegistry = false, SectionPropertyName = nameof(Sections.Updates))]
        [DefaultValue("Release", ValueForAgentService = "Release-Agent-Service")]
        [Documentation(
            description: "Der zu nutzende Update-Kanal. Der Eintrag von \"Disabled\" deaktiviert die Anzeige von verfügbaren Updates. Weitere Änderungen bitte nur in Absprache mit der Beispiel AG.")]
        public string UpdateChannel { get; set; }

        /// <summary>
        /// Has no SectionPropertyName, so the section reset in
        /// OverwriteWithPreconfiguredSettingsWithDefaultsForConfiguredSections never touches it;
        /// when the source lacks a value, the target keeps what it had.
        /// </summary>
        [JsonIgnore]
        [Registry("UpdateUrl", WriteToRegistry = false, AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("https://update.example/product-updates.json")]
        [Documentation(description: "Die Adresse der Update-Liste; die Signatur wird unter dieser Adresse mit der Endung .sig abgerufen")]
        public string UpdateUrl { get; set; }

        [JsonIgnore]
        [Registry("LocalWordConversionEnabled", WriteToRegistry = false)]
        [DefaultValue(true)]
        [Documentation(hideComments: false)]
        public bool? LocalWordConversionEnabled { get; set; }

        /// <summary>
        /// The enum default FIX_SILENTLY applies whenever the value is null, including after a
        /// false Document flag has cleared it.
        /// </summary>
        [Registry("PdfFix", WriteToRegistry = true, SectionPropertyName = nameof(Sections.Document))]
        [DefaultValue(PdfFixBehaviour.FIX_SILENTLY)]
        [Documentation("Die Anwendung versuchen Dokumente mit bekannten Problemen automatisch zu reparieren.")]
        public PdfFixBehaviour? PdfFix { get; set; }

        [Registry("ConvertFormFields", WriteToRegistry = true, SectionPropertyName = nameof(Sections.Document))]
        [DefaultValue(PdfFormConversionBehaviour.CREATE)]
        [Documentation(
            description:
            "Aktiviert die Unterstützung von Formularen bei der Konvertierung von Word-Dokumenten. Dies kann Auswirkungen auf das Layout im späteren PDF haben, da in diesem Format nicht alle Funktionen unterstützt werden.")]
        public PdfFormConversionBehaviour? ConvertFormFields { get; set; }

        /// <summary>
        /// PdfFix, ConvertFormFields, ConvertToPdfA and LorreTixSetDocumentNameToFileName share the
        /// Document section flag; a false flag resets every one of them that the source does not
        /// provide.
        /// </summary>
        [Registry("ConvertToPdfA", SectionPropertyName = nameof(Sections.Document))]
        [DefaultValue(false)]
        [Documentation(
            description:
            "Aktiviert die Dokumentenkonvertierung in das PDF/A Format. Wenn deaktiviert, wird PDF 1.7 genutzt. PDF/A Dokumente erlauben nicht den Einsatz von transparenten Unterschriftsfeldern und von Formularfunktionen.")]
        public bool? ConvertToPdfA { get; set; }

        /// <summary>
        /// The registry key "SetDocumentFolderToFileName" differs from the property name. The copy
        /// methods match by property name, while JSON uses the property name as well, so renaming
        /// the property changes the JSON key and the copy lookup but not the registry key.
        /// </summary>
        [Registry("SetDocumentFolderToFileName", SectionPropertyName = nameof(Sections.Document))]
        [Documentation(
            description:
            "Vorgabe, ob TORDEREL-Dokumentenbeschreibung oder TORDEREL-Originaldateiname als Dateiname für FP Sign genutzt wird.\r\n" +
            "Kann im Dialog bei Signaturanforderungen (Workflow) für die Auswahl der Dokumente für FP Sign geändert werden.\r\n" +
            "Sollten Sie Dokumente von Mandanten vorwiegend in TORDEREL Vorgangsmappen speichern, dann empfehlen wir diese Einstellung zu deaktivieren.")]
        [DefaultValue(true)]
        public bool? LorreTixSetDocumentNameToFileName { get; set; }

        /// <summary>
        /// Excluded from JSON and outside any section, so only a copied value, a direct assignment
        /// or the default true sets it.
        /// </summary>
        [JsonIgnore]
        [Registry("DmsUseAlternativeFileSearch", AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(
            description:
            "Wenn aktiviert, versucht der TORDEREL Connector beim die Originaldatei anhand von Metadaten zu identifizieren, sollte der Verweis ins DMS nicht korrekt sein.")]
        [DefaultValue(true)]
        public bool? DmsUseAlternativeFileSearch { get; set; }

        /// <summary>
        /// The JsonProperty names repeat the property names, which pins the serialized keys;
        /// renaming these reminder properties keeps stored JSON readable.
        /// </summary>
        [JsonProperty("ReminderEnabled")]
        [Registry("LorreTixRemindEnabled", SectionPropertyName = nameof(Sections.WorkflowProcessing), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Einstellung, ob der FP Sign TORDEREL Connector offene Signaturanforderungen (Workflows) erinnern soll.")]
        [DefaultValue(false)]
        public bool? ReminderEnabled { get; set; }

        /// <summary>
        /// A count of days, defaulting to 7; like its neighbours it sits in the WorkflowProcessing
        /// section and is reset with them when that flag is false.
        /// </summary>
        [JsonProperty("RemindOlderThan")]
        [Registry("LorreTixRemindOlderThan", SectionPropertyName = nameof(Sections.WorkflowProcessing), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Einstellung in Tagen nach Erstelldatum oder nach letzter Erinnerung, wann der FP Sign TORDEREL Connector offene Signaturanforderungen (Workflows) erinnern soll.")]
        [DefaultValue(7)]
        public int? RemindOlderThan { get; set; }

        [JsonProperty("RemindCount")]
        [Registry("LorreTixRemindCount", SectionPropertyName = nameof(Sections.WorkflowProcessing), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Einstellung in Anzahl der Erinnerungen, die der FP Sign TORDEREL Connector für offene Signaturanforderungen (Workflows) ausspielen soll.")]
        [DefaultValue(3)]
        public int? RemindCount { get; set; }

        [JsonProperty("CancelAfterRemindExpiry")]
        [Registry("LorreTixCancelAfterRemindExpiry", SectionPropertyName = nameof(Sections.WorkflowProcessing), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Einstellung, ob der FP Sign TORDEREL Connector offene Signaturanforderungen (Workflows) nach Ablauf der Erinnerungsfrist X (Anzahl der Erinnerungen + 1) in FP Sign widerrufen soll.")]
        [DefaultValue(false)]
        public bool? CancelAfterRemindExpiry { get; set; }

        /// <summary>
        /// DownloadWorkflowComments, ShowWorkflowCommentsOnDocumentOpen and DownloadWorkflowReport
        /// all default to false, so these downloads stay off unless a value is supplied.
        /// </summary>
        [JsonProperty("DownloadWorkflowComments")]
        [Registry("DownloadWorkflowComments", SectionPropertyName = nameof(Sections.WorkflowProcessing), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Aktiviert den Abruf von FP Sign Workflowkommentaren und den Import in das Notizenfeld des TORDEREL DMS Dokumentes.")]
        [DefaultValue(false)]
        [AgentServiceCentralConfiguration]
        public bool? DownloadWorkflowComments { get; set; }

        [JsonProperty("ShowWorkflowCommentsOnDocumentOpen")]
        [Registry("ShowWorkflowCommentsOnDocumentOpen", SectionPropertyName = nameof(Sections.WorkflowProcessing), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(
            description:
            "Aktiviert, wenn ein FP Sign Workflowkommentar als Notiz hinterlegt wird, dass beim Aufruf des Dokumentes im TORDEREL DMS die Notiz zuerst angezeigt wird.")]
        [DefaultValue(false)]
        [AgentServiceCentralConfiguration]
        public bool? ShowWorkflowCommentsOnDocumentOpen { get; set; }

        [JsonProperty("DownloadWorkflowReport")]
        [Registry("DownloadWorkflowReport", SectionPropertyName = nameof(Sections.WorkflowProcessing), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Aktiviert den Abruf des FP Sign Workflowberichts und die Ablage im TORDEREL DMS.")]
        [DefaultValue(false)]
        [AgentServiceCentralConfiguration]
        public bool? DownloadWorkflowReport { get; set; }

        /// <summary>
        /// Excluded from JSON and without a section; a null value becomes 150.
        /// </summary>
        [JsonIgnore]
        [DefaultValue(150)]
        [Registry("MaxAgentErrorCount", AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_AGENT_SERVICE)]
        [Documentation(hideComments: false)]
        public int? MaxAgentErrorCount { get; set; }

        /// <summary>
        /// Both workflow tag settings belong to the LorreTixSettings section and default to true.
        /// </summary>
        [Registry("AddWorkflowTagForDocId", SectionPropertyName = nameof(Sections.LorreTixSettings), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.NOT_USED_BY_AGENT_SERVICE)]
        [Documentation(description: "FP Sign Workflows einen Tag mit der Dokumentennummer hinzufügen")]
        [DefaultValue(true)]
        [AgentServiceCentralConfiguration]
        public bool? AddWorkflowTagForDocId { get; set; }

        [Registry("AddWorkflowTagForClient", SectionPropertyName = nameof(Sections.LorreTixSettings), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.NOT_USED_BY_AGENT_SERVICE)]
        [Documentation(description: "FP Sign Workflows einen Tag mit dem Mandantennamen hinzufügen")]
        [DefaultValue(true)]
        [AgentServiceCentralConfiguration]
        public bool? AddWorkflowTagForClient { get; set; }

        /// <summary>
        /// The only setting in the Branding section, so a false Branding flag affects just this
        /// value.
        /// </summary>
        [Registry("LandingPageWorkflowCreation", SectionPropertyName = nameof(Sections.Branding), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.NOT_USED_BY_AGENT_SERVICE)]
        [Documentation(description: "Die Webseite, die nach dem Start eines Workflows angezeigt wird")]
        [DefaultValue("https://app.docportal.example/torderel-completed-request")]
        public string LandingPageWorkflowCreation { get; set; }

        /// <summary>
        /// Three different names for one setting: the JSON key "ProxyUrl", the property ProxyHost
        /// and the registry key "ProxyHost". DefaultValue(null) means SetDefaultValues leaves it
        /// null.
        /// </summary>
        [JsonProperty("ProxyUrl")]
        [Registry("ProxyHost", SectionPropertyName = nameof(Sections.ProxySection), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Hostname des Proxy-Servers")]
        [DefaultValue(null)]
        public string ProxyHost { get; set; }

        /// <summary>
        /// Nullable port with a null default, unlike the string ports of the connection sections
        /// further down.
        /// </summary>
        [Registry("ProxyPort", SectionPropertyName = nameof(Sections.ProxySection), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Port des Proxy-Servers", range: "1...65536")]
        [DefaultValue(null)]
        public int? ProxyPort { get; set; }

        /// <summary>
        /// The proxy username and password are both excluded from JSON serialization; they come
        /// only from copied or directly set values.
        /// </summary>
        [JsonIgnore]
        [Registry("ProxyUsername", SectionPropertyName = nameof(Sections.ProxySection), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Benutzername für die Autorisierung am Proxy-Server")]
        [DefaultValue(null)]
        public string ProxyUsername { get; set; }

        [JsonIgnore]
        [Registry("ProxyPassword", SectionPropertyName = nameof(Sections.ProxySection), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Passwort für die Autorisierung am Proxy-Server")]
        [DefaultValue(null)]
        public string ProxyPassword { get; set; }

        /// <summary>
        /// The registry key "ProxyDisable" lacks the trailing d of the property name. The value
        /// also sits in ProxySection, so it is reset along with the other proxy values when that
        /// flag is false and the source has none.
        /// </summary>
        [JsonIgnore]
        [Registry("ProxyDisable", SectionPropertyName = nameof(Sections.ProxySection), SectionPropertyDisableIgnore = true)]
        [DefaultValue(false)]
        [Documentation(description: "Einstellung, ob der Proxy-Bereich im Konfigurationsdialog deaktiviert wird")]
        public bool? ProxyDisabled { get; set; }

        [Registry("TorderelConnectProtocol", SectionPropertyName = nameof(Sections.TorderelConnect), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("https://")]
        [Documentation(range: "https:// | http://")]
        public string TorderelConnectProtocol {
            get; set;
        }

        /// <summary>
        /// SetDefaultValues turns a null host into an empty string, so code reading this setting
        /// sees "" rather than null once defaults are applied.
        /// </summary>
        [Registry("TorderelConnectHost", SectionPropertyName = nameof(Sections.TorderelConnect), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("")]
        [Documentation(description: "Der Hostname des Servers, auf dem DATEVconnect installiert ist")]
        public string TorderelConnectHost {
            get; set;
        }

        /// <summary>
        /// The port is kept as a string with the default "58452", not as a number.
        /// </summary>
        [Registry("TorderelConnectPort", SectionPropertyName = nameof(Sections.TorderelConnect), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("58452")]
        public string TorderelConnectPort {
            get; set;
        }

        [Registry("TorderelConnectTrustAllSSLCerts", SectionPropertyName = nameof(Sections.TorderelConnect), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(description: "Falls aktiviert, wird eine Zertifikatsprüfung bei der SSL-Verbindung zum DATEVconnect NICHT durchgeführt")]
        [DefaultValue(false)]
        public bool? TorderelConnectTrustAllSSLCerts { get; set; }

        /// <summary>
        /// Excluded from JSON; a null value becomes 3.
        /// </summary>
        [JsonIgnore]
        [Registry("TorderelDmsMaxParallelDownloads", SectionPropertyName = nameof(Sections.TorderelConnect), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.NOT_USED_BY_AGENT_SERVICE)]
        [Documentation(
            description:
            "Maximale Verbindungen zu TORDEREL DMS beim Dokumentendownload - eine Reduktion kann helfen, falls ein Timeout auftritt")]
        [DefaultValue(3)]
        public int? TorderelDmsMaxParallelDownloads { get; set; }

        #region Agent service configuration

        /// <summary>
        /// The agent-service connection values are excluded from JSON, apart from
        /// AgentServiceTrustAllSSLCerts, which has no JsonIgnore.
        /// </summary>
        [JsonIgnore]
        [Registry("AgentServiceProtocol", SectionPropertyName = nameof(Sections.AgentService), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("https://")]
        [Documentation(range: "https:// | http://")]
        public string AgentServiceProtocol {
            get; set;
        }

        /// <summary>
        /// Together with AgentServicePort this drives AgentServiceEnabled. The default "" keeps
        /// agent mode off after SetDefaultValues unless a host is configured.
        /// </summary>
        [JsonIgnore]
        [Registry("AgentServiceHost", SectionPropertyName = nameof(Sections.AgentService), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH,
            ForceIncludeAsComment = true)]
        [DefaultValue("")]
        [Documentation(
            description:
            "Der Hostname des Servers, auf dem der Agent-Service installiert ist. Das Setzen dieses Werts aktiviert den Agent Service Modus")]
        public string AgentServiceHost {
            get; set;
        }

        /// <summary>
        /// Because this default, "7228", is not blank, the host alone decides AgentServiceEnabled
        /// once defaults have been applied.
        /// </summary>
        [JsonIgnore]
        [Registry("AgentServicePort", SectionPropertyName = nameof(Sections.AgentService), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("7228")]
        public string AgentServicePort { get; set; }

        /// <summary>
        /// The registry key "AgentTrustAllSSLCerts" is shorter than the property name, which is
        /// what the copy methods use.
        /// </summary>
        [Registry("AgentTrustAllSSLCerts", SectionPropertyName = nameof(Sections.AgentService), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_AGENT_SERVICE)]
        [Documentation(
            description:
            "Falls aktiviert, wird eine Zertifikatsprüfung bei der SSL-Verbindung zum Agent-Service NICHT durchgeführt")]
        [DefaultValue(false)]
        public bool? AgentServiceTrustAllSSLCerts { get; set; }

        /// <summary>
        /// Derived on every read, with no backing value and no JSON output. Example: host "srv"
        /// with port "7228" gives true; host "srv" with port null, "" or "  " gives false, because
        /// whitespace counts as blank.
        /// </summary>
        [JsonIgnore]
        public bool AgentServiceEnabled => !string.IsNullOrWhiteSpace(AgentServiceHost) && !string.IsNullOrWhiteSpace(AgentServicePort);

        #endregion

        /// <summary>
        /// The backing field starts as null, so the getter returns null until the first assignment;
        /// that lets SetDefaultValues apply the DefaultValueObservableCollection default.
        /// </summary>
        [Registry("Placeholders", SectionPropertyName = nameof(Sections.Placeholders))]
        [Documentation(description: "Einstellung für Platzhalter-Begriffe, die der FP Sign TORDEREL Connector in Dokumenten finden soll.")]
        [DefaultValueObservableCollection(typeof(string))]
        public ObservableCollection<string> PlaceholderKeywords {
            get {
                return placeholderKeywords;
            }
            // Copies the given items into a new collection sorted with the default string
            // comparer; for example ["Unterschrift", "Datum"] becomes ["Datum", "Unterschrift"].
            // Items added later through Add are not re-sorted. Handlers attached to the previous
            // collection do not see the new instance.
            set {
                if (value != null) {
                    placeholderKeywords = new ObservableCollection<string>(value.OrderBy(ph => ph).ToList());
                } else {
                    // After any assignment, even of null, the getter no longer returns null.
                    // SetDefaultValues therefore never defaults this property once null has been
                    // assigned; it stays empty.
                    placeholderKeywords = new ObservableCollection<string>();
                }
            }
        }

        /// <summary>
        /// Null until the setter first runs.
        /// </summary>
        [JsonIgnore]
        private ObservableCollection<string> placeholderKeywords = null;

        /// <summary>
        /// The registry key "PlaceholderAdjustSize" differs from the property name
        /// PlaceholderAdjustPosition.
        /// </summary>
        [Registry("PlaceholderAdjustSize", SectionPropertyName = nameof(Sections.Placeholders))]
        [Documentation(description: "Einstellung, ob die Länge der Platzhalter-Begriffe die Größe der platzierten Signaturposition beeinflusst.")]
        [DefaultValue(false)]
        public bool? PlaceholderAdjustPosition { get; set; }

        /// <summary>
        /// The registry key "PlaceholderStripDocument" differs from the property name.
        /// </summary>
        [Registry("PlaceholderStripDocument", SectionPropertyName = nameof(Sections.Placeholders))]
        [DefaultValue(false)]
        [Documentation(hideComments: false)]
        public bool? PlaceholderRemoveKeywordsFromPdf { get; set; }

        /// <summary>
        /// The default width 200 and the height 80 below are applied independently, each only when
        /// its own value is null.
        /// </summary>
        [Registry("PlaceholderDesiredWidth", SectionPropertyName = nameof(Sections.Placeholders))]
        [Documentation(description: "Einstellung der Standardbreite für platzierte Signaturpositionen")]
        [DefaultValue(200)]
        public int? PlaceholderDesiredWidth { get; set; }

        [Registry("PlaceholderDesiredHeight", SectionPropertyName = nameof(Sections.Placeholders))]
        [Documentation(description: "Einstellung der Standardhöhe für platzierte Signaturpositionen")]
        [DefaultValue(80)]
        public int? PlaceholderDesiredHeight { get; set; }

        /// <summary>
        /// The enum default MIDDLE_CENTER is applied only when the value is null.
        /// </summary>
        [Registry("PlaceholderPosition", SectionPropertyName = nameof(Sections.Placeholders))]
        [Documentation(description: "Einstellung, wo der Platzhalter-Begriff im Verhältnis zur platzierten Signaturposition steht")]
        [DefaultValue(SignaturePosition.MIDDLE_CENTER)]
        public SignaturePosition? PlaceholderSignaturePosition { get; set; }

        #region Data sources

        /// <summary>
        /// The Relationships flag covers the extraction switches here, ExcludedTorderelRelations
        /// and EnableMultiClientSelection; a false flag resets all of those that the source does
        /// not provide.
        /// </summary>
        [Registry("RelationshipSourceOrganization", SectionPropertyName = nameof(Sections.Relationships))]
        [DefaultValue(false)]
        [Documentation(
            description:
            "Aktiviert das Auslesen der Mitarbeiterdaten der TORDEREL-Organisation als Quelle aus dem TORDEREL DMS für die Auswahl der Signaturempfänger bei Signaturanforderungen (Workflows).")]
        public bool? EnableOrganizationExtraction { get; set; }

        /// <summary>
        /// The registry key "RelationshipSourceDepartment" differs from the property name.
        /// </summary>
        [Registry("RelationshipSourceDepartment", SectionPropertyName = nameof(Sections.Relationships))]
        [DefaultValue(true)]
        [Documentation(description: "Beschränkt das Auslesen der Mitarbeiterdaten der TORDEREL-Organisation auf die Niederlassung")]
        public bool? IncludeBranchInOrganization { get; set; }

        [Registry("RelationshipSourceOrderManagement", SectionPropertyName = nameof(Sections.Relationships))]
        [DefaultValue(false)]
        [Documentation(
            description:
            "Aktiviert das Auslesen der EO Comfort Auftragszuständigkeiten als Quelle aus dem TORDEREL DMS für die Auswahl der Signaturempfänger bei Signaturanforderungen (Workflows)")]
        public bool? EnableOrderManagementExtraction { get; set; }

        [Registry("RelationshipSourceLaw", SectionPropertyName = nameof(Sections.Relationships))]
        [DefaultValue(true)]
        [Documentation(description: "Aktiviert das Auslesen der Stammdaten aus TORDEREL Anwalt classic Akten")]
        public bool? EnableLawExtraction { get; set; }

        [Registry("RelationshipSourceLawOtherParties", SectionPropertyName = nameof(Sections.Relationships))]
        [DefaultValue(true)]
        [Documentation(description: "Aktiviert das Auslesen der Stammdaten von Drittparteien aus TORDEREL Anwalt classic Akten")]
        public bool? EnableLawExtractionForOtherParties { get; set; }

        #endregion

        #region TORDEREL Statuses

        /// <summary>
        /// The JSON keys use a "TorderelState" prefix while the properties and registry keys use
        /// "DmsStatus"; some suffixes also differ, for example "Complete" against "Finished". Every
        /// status defaults to null.
        /// </summary>
        [JsonProperty("TorderelStateWorkflowStarted")]
        [Documentation(description: "DMS Status, der bei Start einer Signaturanforderung (Workflow) für das TORDEREL DMS Dokument gesetzt wird")]
        [Registry("DmsStatusWorkflowStarted", SectionPropertyName = nameof(Sections.DmsStatus), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.NOT_USED_BY_AGENT_SERVICE)]
        [DefaultValue(null)]
        public string DmsStatusWorkflowStarted { get; set; }

        [JsonProperty("TorderelStateWorkflowComplete")]
        [Documentation(description: "DMS Status, der bei Abschluss einer Signaturanforderung (Workflow) für das TORDEREL DMS Dokument gesetzt wird")]
        [Registry("DmsStatusWorkflowFinished", SectionPropertyName = nameof(Sections.DmsStatus), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(null)]
        [AgentServiceCentralConfiguration]
        public string DmsStatusWorkflowFinished { get; set; }

        [JsonProperty("TorderelStateWorkflowRejected")]
        [Documentation(description: "DMS Status, der bei Ablehnung einer Signaturanforderung (Workflow) für das TORDEREL DMS Dokument gesetzt wird")]
        [Registry("DmsStatusWorkflowRejected", SectionPropertyName = nameof(Sections.DmsStatus), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(null)]
        [AgentServiceCentralConfiguration]
        public string DmsStatusWorkflowRejected { get; set; }

        [JsonProperty("TorderelStateWorkflowAborted")]
        [Documentation(
            description:
            "DMS Status, der bei Abbruch (z.B. durch die automatische Erinnerung) einer Signaturanforderung (Workflow) für das TORDEREL DMS Dokument gesetzt wird")]
        [Registry("DmsStatusWorkflowAborted", SectionPropertyName = nameof(Sections.DmsStatus), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(null)]
        [AgentServiceCentralConfiguration]
        public string DmsStatusWorkflowAborted { get; set; }

        /// <summary>
        /// The JSON key ends in "Failed" while the property and registry key end in "Error".
        /// </summary>
        [JsonProperty("TorderelStateWorkflowFailed")]
        [Documentation(
            description:
            "DMS Status, der bei einem Fehler bei der Verarbeitung einer Signaturanforderung (Workflow) für das TORDEREL DMS Dokument gesetzt wird")]
        [Registry("DmsStatusWorkflowError", SectionPropertyName = nameof(Sections.DmsStatus), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(null)]
        [AgentServiceCentralConfiguration]
        public string DmsStatusWorkflowError { get; set; }

        [JsonProperty("TorderelStateSignatureStarted")]
        [Documentation(
            description:
            "DMS Status, der bei Start einer Signaturanforderung (FP Sign Signaturdienste) für das TORDEREL DMS Dokument gesetzt wird")]
        [Registry("DmsStatusSignatureStarted", SectionPropertyName = nameof(Sections.DmsStatus), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.NOT_USED_BY_AGENT_SERVICE)]
        [DefaultValue(null)]
        public string DmsStatusSignatureStarted { get; set; }

        [JsonProperty("TorderelStateSignatureComplete")]
        [Documentation(
            description:
            "DMS Status, der bei Abschluss einer Signaturanforderung (FP Sign Signaturdienste) für das TORDEREL DMS Dokument gesetzt wird")]
        [Registry("DmsStatusSignatureFinished", SectionPropertyName = nameof(Sections.DmsStatus), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(null)]
        [AgentServiceCentralConfiguration]
        public string DmsStatusSignatureFinished { get; set; }

        [JsonProperty("TorderelStateSignatureFailed")]
        [Documentation(
            description:
            "DMS Status, der bei Start einer Signaturanforderung (FP Sign Signaturdienste) für das TORDEREL DMS Dokument gesetzt wird")]
        [Registry("DmsStatusSignatureError", SectionPropertyName = nameof(Sections.DmsStatus), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(null)]
        [AgentServiceCentralConfiguration]
        public string DmsStatusSignatureError { get; set; }

        #endregion 

        /// <summary>
        /// Timeouts in seconds, excluded from JSON and outside any section; null becomes 30 here
        /// and 120 for the next one.
        /// </summary>
        [JsonIgnore]
        [Registry("TimeoutTorderelConnect", AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(30)]
        [Documentation(description: "Der Timeout in Sekunden für Verbindungen mit DATEVconnect")]
        public int? TimeoutTorderelConnect { get; set; }

        /// <summary>
        /// The registry key "TimeoutLorreTixConnect" differs from the property name.
        /// </summary>
        [JsonIgnore]
        [Registry("TimeoutLorreTixConnect", AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(120)]
        [Documentation(description: "Der Timeout in Sekunden für Verbindungen mit FP Sign")]
        public int? TimeoutLorreTix { get; set; }

        /// <summary>
        /// The service addresses are excluded from JSON and have no section, so they come from
        /// copied values or from their defaults.
        /// </summary>
        [JsonIgnore]
        [Registry("LorreTixWorkflowUrl", WriteToRegistry = false, AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("https://workflow.fp-sign.com/api/v2")]
        [Documentation(description: "Die Adresse der Workflow-API des Signaturdienstes")]
        public string LorreTixWorkflowUrl { get; set; }

        [JsonIgnore]
        [Registry("LorreTixAuthUrl", WriteToRegistry = false, AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("https://auth.fp-sign.com/api/v2")]
        [Documentation(description: "Die Adresse der Anmelde-API des Signaturdienstes")]
        public string LorreTixAuthUrl { get; set; }

        [JsonIgnore]
        [Registry("LorreTixUserUrl", WriteToRegistry = false, AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("https://user.fp-sign.com/api/v2")]
        [Documentation(description: "Die Adresse der Benutzer-API des Signaturdienstes")]
        public string LorreTixUserUrl { get; set; }

        [JsonIgnore]
        [Registry("LorreTixAppUrl", WriteToRegistry = false)]
        [DefaultValue("https://app.fp-sign.com")]
        [Documentation(description: "Die Adresse der Web-Anwendung des Signaturdienstes, die im Browser geöffnet wird")]
        public string LorreTixAppUrl { get; set; }

        [JsonIgnore]
        [Registry("LicenseUrl", WriteToRegistry = false, AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue("https://license.fp-dbs.net/fp-sign")]
        [Documentation(description: "Die Adresse des Lizenzservers")]
        public string LicenseUrl { get; set; }

        /// <summary>
        /// Serialized as "DefaultLorreTixSignatureLevel", read from the registry key
        /// "LorreTixDefaultSignature", and defaulting to QualifiedSignatureSignMe.
        /// </summary>
        [JsonProperty("DefaultLorreTixSignatureLevel")]
        [Registry("LorreTixDefaultSignature", SectionPropertyName = nameof(Sections.LorreTixSettings))]
        [DefaultValue(SignatureOption.QualifiedSignatureSignMe)]
        [Documentation(
            description:
            "Vorgabe des Standard-Signaturniveaus für FP Sign Workflow-Empfänger.\r\n" +
            "Kann im Dialog für die Empfänger einer Signaturanforderung geändert werden.",
            range: "Bitte über die Konfiguration einstellen und exportieren")]
        public SignatureOption? LorreTixDefaultSignature { get; set; }

        /// <summary>
        /// An auto-property: unlike PlaceholderKeywords, a null value stays null, so
        /// SetDefaultValues can apply DefaultValueList, and the section reset really clears it.
        /// </summary>
        [JsonProperty("TorderelRelationsToIgnore")]
        [Registry("ExcludedTorderelRelations", SectionPropertyName = nameof(Sections.Relationships), IsSeparatedList = true)]
        [Documentation(description: "Einstellung für den Ausschluss von Beziehungen, die für die Auswahl der Signaturempfänger bei Signaturanforderungen (Workflows) nicht angezeigt werden.")]
        [DefaultValueList(typeof(string))]
        public List<string> ExcludedTorderelRelations { get; set; }

        /// <summary>
        /// Serialized as "DeleteWorkflowAfterDownload" while the registry key is
        /// "LorreTixDeleteAfterWorkflow".
        /// </summary>
        [JsonProperty("DeleteWorkflowAfterDownload")]
        [Documentation(description: "Einstellung, ob signierte Dokumente nach Abschluss in FP Sign und Import ins TORDEREL DMS in FP Sign gelöscht werden sollen.")]
        [Registry("LorreTixDeleteAfterWorkflow", SectionPropertyName = nameof(Sections.WorkflowProcessing), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(false)]
        public bool? LorreTixDeleteAfterWorkflow { get; set; }

        [Registry("LorreTixAllowDelegation", SectionPropertyName = nameof(Sections.LorreTixSettings))]
        [Documentation(
            description:
            "Vorgabe, ob Delegation in FP Sign Signaturanforderungen (Workflows) standardmäßig aktiviert wird.\r\nKann in der Browserauswahl für FP Sign Signaturanforderungen (Workflows) geändert werden.")]
        [DefaultValue(true)]
        public bool? LorreTixAllowDelegation { get; set; }

        [Registry("LorreTixNotifyAll", SectionPropertyName = nameof(Sections.LorreTixSettings))]
        [Documentation(description: "Benachrichtigung an alle Teilnehmer nach Abschluss oder Abbruch")]
        [DefaultValue(true)]
        public bool? LorreTixNotifyAll { get; set; }

        [Registry("LorreTixDontSendDocumentsViaMail", SectionPropertyName = nameof(Sections.LorreTixSettings))]
        [Documentation(
            description:
            "Vorgabe, ob Versandunterdrückung für abgeschlossene FP Sign Dokumente in FP Sign Signaturanforderungen (Workflows) standardmäßig aktiviert wird.\r\nKann in der Browserauswahl für FP Sign Signaturanforderungen (Workflows) geändert werden.")]
        [DefaultValue(false)]
        public bool? LorreTixDontSendDocumentsViaMail { get; set; }

        /// <summary>
        /// The attribute qualifies the enum with "Models." because the property has the same name
        /// as its type.
        /// </summary>
        [Registry("SignatureMetadataEmbedMode", SectionPropertyName = nameof(Sections.LorreTixSettings))]
        [Documentation(description: "Vorgabe, ob Metadaten in das Signaturbild eingebettet werden sollen.")]
        [DefaultValue(Models.SignatureMetadataEmbedMode.NoPreset)]
        public SignatureMetadataEmbedMode? SignatureMetadataEmbedMode { get; set; }

        /// <summary>
        /// A count of days, defaulting to 120; it belongs to the Data section.
        /// </summary>
        [JsonProperty("CleanupAfterDays")]
        [Registry("CleanupAfterDays", SectionPropertyName = nameof(Sections.Data), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(120)]
        [Documentation(description: "Anzahl der Tage ohne Änderung, nach denen ältere Einträge in der Anwendungsdatenbank bereinigt werden.")]
        [AgentServiceCentralConfiguration]
        public int? CleanupAfterDays { get; set; }

        /// <summary>
        /// Read from the registry key "UpdateCheckEnabled" and reset with UpdateChannel when the
        /// Updates flag is false.
        /// </summary>
        [Registry("UpdateCheckEnabled", SectionPropertyName = nameof(Sections.Updates))]
        [DefaultValue(true)]
        [Documentation(description: "Aktiviert / Deaktiviert den Abruf von Updates für den FP Sign TORDEREL Connector")]
        public bool? AutomaticUpdateCheckEnabled { get; set; }

        /// <summary>
        /// The initializer makes the value false from construction on, so SetDefaultValues keeps
        /// false unless null was assigned first. It carries no Registry attribute.
        /// </summary>
        [JsonIgnore]
        [DefaultValue(false)]
        [Documentation(description: "Nach Abschluss einen Verifikationsbericht der Signaturen im DMS ablegen", hideComments: false)]
        [AgentServiceCentralConfiguration]
        public bool? DownloadVerificationReport { get; set; } = false;

        /// <summary>
        /// Excluded from JSON and outside any section; null becomes the built-in default address.
        /// </summary>
        [JsonIgnore]
        [Registry("SupportAddress")]
        [Documentation(description: "Erlaubt es, die im Programm hinterlegte Supportadresse anzupassen.")]
        [DefaultValue("support@docportal.example")]
        public string SupportAddress { get; set; }

        [JsonIgnore]
        [Registry("AddConsultingLink")]
        [Documentation(description: "Blendet im Supportbereich der Einstellungen einen Hinweis auf die Beratungsdienstleistung ein.")]
        [DefaultValue(true)]
        public bool? AddConsultingLink { get; set; }

        /// <summary>
        /// Excluded from JSON, with a null default.
        /// </summary>
        [JsonIgnore]
        [Registry("DBPath")]
        [DefaultValue(null)]
        [Documentation(description: "Dieses Feature ist durch den FP Sign TORDEREL Connector Agent Service abgelöst und damit veraltet.")]
        public string DBPath { get; set; }

        /// <summary>
        /// Excluded from JSON, with a null default, so no login name is preset unless one is
        /// supplied.
        /// </summary>
        [JsonIgnore]
        [Registry("DefaultLogin")]
        [DefaultValue(null)]
        [Documentation(description: "Vorgabe des Benutzernamens im Login-Dialog des FP Sign TORDEREL Connector.\r\nKann im Login-Dialog geändert werden.")]
        public string DefaultLogin { get; set; }

        /// <summary>
        /// The only registry-backed setting declared as a plain bool. It starts as true and can
        /// never be null, so SetDefaultValues leaves it alone, and it has no section that could
        /// reset it.
        /// </summary>
        [JsonIgnore]
        [Registry("UploadNewIfDmsDocumentIsMissing", AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [DefaultValue(true)]
        [Documentation(
            description:
            "Sollte das ursprüngliche Dokument im DMS nicht gefunden werden, wird die Datei separat in der Vorgangsmappe gespeichert. Funktioniert nur, wenn TORDEREL DMS eingesetzt wird.")]
        public bool UploadNewIfDmsDocumentIsMissing { get; set; } = true;

        /// <summary>
        /// The registry key "TorderelCacheDuration" drops the "Minutes" suffix of the property
        /// name.
        /// </summary>
        [JsonIgnore]
        [Registry("TorderelCacheDuration", WriteToRegistry = false)]
        [DefaultValue(3)]
        [Documentation(description: "Die abgerufenen Stammdaten werden in einem Cache zwischengespeichert. Dieser Wert definiert die Cache-Dauer in Minuten.")]
        public int? TorderelCacheDurationMinutes { get; set; }

        /// <summary>
        /// Belongs to the Relationships section and defaults to false.
        /// </summary>
        [Registry("EnableMultiClientSelection", SectionPropertyName = nameof(Sections.Relationships), AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.NOT_USED_BY_AGENT_SERVICE)]
        [DefaultValue(false)]
        [Documentation(description: "Erlaubt die Auswahl von Dokumenten übergreifend über mehrerere Mandanten")]
        public bool? EnableMultiClientSelection { get; set; }

        /// <summary>
        /// Defaults to true normally and to false when AgentServiceEnabled is true at the moment
        /// SetDefaultValues reaches this property.
        /// </summary>
        [JsonIgnore]
        [DefaultValue(true, ValueForAgentService = false)]
        [Registry("AllowOverviewDeletion", WriteToRegistry = false, AgentServiceUsage = RegistryAttribute.AgentServiceUsageDescription.USED_BY_BOTH)]
        [Documentation(
            description: "Wenn aktiviert, können Anwender abgeschlossene oder abgebrochene Vorgänge aus der Vorgangsübersicht entfernen. Dies betrifft nicht die Workflows in FP Sign selber.")]
        public bool? AllowOverviewDeletion { get; set; }

        /// <summary>
        /// Copies Sections first and then each property returned by
        /// GetPropertiesWithRegistryAttribute, by name, from this instance onto targetSettings. The
        /// result of each copy is ignored, and section flags and defaults play no part here.
        /// </summary>
        public void OverwriteWithPreconfiguredSettings(SettingsModel targetSettings) {
            Tools.CopyIfPresent(nameof(this.Sections), this, targetSettings);
            foreach(var property in AttributeTools.GetPropertiesWithRegistryAttribute<SettingsModel>()) {
                Tools.CopyIfPresent(property.Name, this, targetSettings);
            }
        }

        /// <summary>
        /// After this method, targetSettings and this instance share one Sections object when this
        /// one has a non-null Sections; otherwise the target keeps its own. Call SetDefaultValues
        /// on the target afterwards so that the values nulled here receive their defaults.
        /// </summary>
        public void OverwriteWithPreconfiguredSettingsWithDefaultsForConfiguredSections(SettingsModel targetSettings) {
            targetSettings.Sections = this.Sections ?? targetSettings.Sections;

            //Uebernimmt Werte für bestimmte Sections, wenn der Wert im MSI auf null gesetzt wird
            foreach (var property in AttributeTools.GetPropertiesWithRegistryAttribute<SettingsModel>()) {
                // A false result means the source supplied no value for this property, so the
                // section check decides whether the target's current value is kept.
                if (!Tools.CopyIfPresent(property.Name, this, targetSettings)) {
                    log.Debug($"No registry value for {property.Name}, checking if section is locked...");

                    // Only properties with a SectionPropertyName reach the reset; all others keep
                    // the target's value.
                    if (property.GetCustomAttributes(typeof(RegistryAttribute), false).FirstOrDefault() is RegistryAttribute registry &&
                        !string.IsNullOrEmpty(registry.SectionPropertyName)) {
                        // A SectionPropertyName that matches no Sections property yields null
                        // here, and the target value is left as it is.
                        var sectionProperty = typeof(Sections).GetProperty(registry.SectionPropertyName);
                        if (sectionProperty != null)
                            if (sectionProperty.GetValue(Sections) is bool regSection && !regSection) {
                                log.Debug($"Section {registry.SectionPropertyName} is locked and no registry value for {property.Name}, setting to null to apply default later");

                                // If the section is locked (disabled), we don't want to apply the registry value in this case,
                                // set the property to null so that the default value is applied in the logic
                                property.SetValue(targetSettings, null);
                            }
                    }
                }
            }
        }
    }
}
