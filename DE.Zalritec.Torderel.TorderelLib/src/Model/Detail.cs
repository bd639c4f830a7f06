/*
 * Defines a serializable record of personal, identity and company-register values that is
 * exchanged as JSON under snake_case member names. Values come in through the all-optional
 * constructor or the property setters. They go out through ToJson, which hands the object to
 * Newtonsoft.Json, or through ToString, which builds a readable dump. Equals compares every
 * member, and compares list members item by item in order; GetHashCode folds the same members,
 * using GetItemsHashCode for lists, so that the two agree. Validate checks the maximum length of
 * fourteen string members and reports each one that is too long separately.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;
using DE.Zalritec.Torderel.TorderelLib.Client;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{ 
    /// <summary>
    /// The class carries both DataContract and Serializable. Because DataContract is present,
    /// Newtonsoft.Json serializes only members marked DataMember and uses the Name given there, so
    /// renaming a C# property leaves the JSON unchanged while editing a Name changes it. Every
    /// DataMember sets EmitDefaultValue to false, so a null member is left out of the JSON instead
    /// of being written as null. Both nested enums start at 1, so the default 0 of either enum type
    /// has no named member. Their properties are nullable, and null is what Equals, GetHashCode and
    /// the JSON output treat as absent.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Detail : IEquatable<Detail>, IValidatableObject
    {
        /// <summary>
        /// Defines NationalRight
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum NationalRightEnum
        {
            
            /// <summary>
            /// Enum DE for value: DE
            /// </summary>
            [EnumMember(Value = "DE")]
            DE = 1,
            
            /// <summary>
            /// Enum AT for value: AT
            /// </summary>
            [EnumMember(Value = "AT")]
            AT = 2
        }

        /// <summary>
        /// Gets or Sets NationalRight
        /// </summary>
        [DataMember(Name="national_right", EmitDefaultValue=false)]
        public NationalRightEnum? NationalRight { get; set; }
        /// <summary>
        /// Defines WindingUpProceedings
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum WindingUpProceedingsEnum
        {
            
            /// <summary>
            /// Enum IA for value: IA
            /// </summary>
            [EnumMember(Value = "IA")]
            IA = 1,
            
            /// <summary>
            /// Enum IL for value: IL
            /// </summary>
            [EnumMember(Value = "IL")]
            IL = 2,
            
            /// <summary>
            /// Enum INABW for value: INABW
            /// </summary>
            [EnumMember(Value = "INABW")]
            INABW = 3,
            
            /// <summary>
            /// Enum INLIQ for value: INLIQ
            /// </summary>
            [EnumMember(Value = "INLIQ")]
            INLIQ = 4
        }

        /// <summary>
        /// Gets or Sets WindingUpProceedings
        /// </summary>
        [DataMember(Name="winding_up_proceedings", EmitDefaultValue=false)]
        public WindingUpProceedingsEnum? WindingUpProceedings { get; set; }

        /// <summary>
        /// Every parameter is optional and defaults to null, so new Detail() gives an instance with
        /// all members null, and callers normally pass only the arguments they need, by name.
        /// NationalRight and the private-set members are not parameters, so a constructed instance
        /// leaves them null. The private-set members are the economic-activity classification lists
        /// and codes, RegisteredCompanyNames, CurrentRegisteredCompanyName and RegistrationDate.
        /// The constructor checks nothing; length limits are reported only when Validate runs.
        /// </summary>
        public Detail(string complimentaryClose = default(string), string correspondenceTitle = default(string), string note = default(string), string salutation = default(string), string allFirstNames = default(string), string birthName = default(string), List<Consideration> considerations = default(List<Consideration>), string currentConsideration = default(string), string countryOfBirth = default(string), DateTime? dateOfDeath = default(DateTime?), DateTime? dateOfExpiry = default(DateTime?), DateTime? dateOfIssue = default(DateTime?), string degree = default(string), List<Denomination> denominations = default(List<Denomination>), string currentDenomination = default(string), List<FederalState> federalStatesOfNaturalPerson = default(List<FederalState>), string currentFederalStateOfNaturalPerson = default(string), string identificationNumber = default(string), string issuingAuthority = default(string), List<JobTitle> jobTitles = default(List<JobTitle>), string currentJobTitle = default(string), List<MaritalStatus> maritalStatuses = default(List<MaritalStatus>), string currentMaritalStatus = default(string), string namePrefix = default(string), string nationality = default(string), string paperOfIdentity = default(string), string pensionInsuranceInstitute = default(string), string placeOfBirth = default(string), string registerOfBirthsNumber = default(string), string registerOfficeOfBirth = default(string), string socialSecurityNumber = default(string), string titleOfNobility = default(string), List<CountryOfHeadOffice> countriesOfHeadOffice = default(List<CountryOfHeadOffice>), string currentCountryOfHeadOffice = default(string), DateTime? dateOfMemorandumOfAssociation = default(DateTime?), List<DistributionOfProfit> distributionsOfProfit = default(List<DistributionOfProfit>), string currentDistributionOfProfit = default(string), List<EnterprisePurpose> enterprisePurposes = default(List<EnterprisePurpose>), string currentEnterprisePurpose = default(string), List<FederalStateMAD> federalStatesMadOfLegalPerson = default(List<FederalStateMAD>), int? currentFederalStateMadOfLegalPerson = default(int?), List<FederalState> federalStatesOfLegalPerson = default(List<FederalState>), string currentFederalStateOfLegalPerson = default(string), List<FiscalYear> fiscalYears = default(List<FiscalYear>), string currentFiscalYear = default(string), List<KindOfRegisterCourt> kindOfRegisterCourts = default(List<KindOfRegisterCourt>), string currentKindOfRegisterCourt = default(string), List<LocationOfHeadOffice> locationsOfHeadOffice = default(List<LocationOfHeadOffice>), string currentLocationOfHeadOffice = default(string), List<NameOfRegisterCourt> namesOfRegisterCourt = default(List<NameOfRegisterCourt>), string currentNameOfRegisterCourt = default(string), List<RegistrationNumber> registrationNumbers = default(List<RegistrationNumber>), string currentRegistrationNumber = default(string), List<CompanyName> threeLinedCompanyNamesFirstLine = default(List<CompanyName>), string currentThreeLinedCompanyNameFirstLine = default(string), List<CompanyName> threeLinedCompanyNamesSecondLine = default(List<CompanyName>), string currentThreeLinedCompanyNameSecondLine = default(string), List<CompanyName> threeLinedCompanyNamesThirdLine = default(List<CompanyName>), string currentThreeLinedCompanyNameThirdLine = default(string), List<CompanyName> twoLinedCompanyNamesFirstLine = default(List<CompanyName>), string currentTwoLinedCompanyNameFirstLine = default(string), List<CompanyName> twoLinedCompanyNamesSecondLine = default(List<CompanyName>), string currentTwoLinedCompanyNameSecondLine = default(string), DateTime? windingUpDate = default(DateTime?), WindingUpProceedingsEnum? windingUpProceedings = default(WindingUpProceedingsEnum?))
        {
            // Each argument is stored exactly as given, through a plain auto-property setter, with
            // no trimming, conversion or side effect.
            this.ComplimentaryClose = complimentaryClose;
            // Strings of any length are accepted here, including values that Validate would later
            // report as too long.
            this.CorrespondenceTitle = correspondenceTitle;
            this.Note = note;
            this.Salutation = salutation;
            // Whitespace and letter case are kept as passed, and both affect Equals, because
            // string comparison there is exact and ordinal.
            this.AllFirstNames = allFirstNames;
            this.BirthName = birthName;
            // List arguments are stored by reference and are not copied. If the caller later
            // changes the same list, the change shows up in this instance, in Equals, in
            // GetHashCode and in the JSON.
            this.Considerations = considerations;
            // CurrentConsideration is a separate string from the Considerations list. Nothing here
            // requires it to match an entry in that list, and the two are compared, hashed and
            // serialized independently.
            this.CurrentConsideration = currentConsideration;
            this.CountryOfBirth = countryOfBirth;
            // The dates are nullable DateTime values. Null means no date, and a null date is
            // omitted from the JSON output.
            this.DateOfDeath = dateOfDeath;
            this.DateOfExpiry = dateOfExpiry;
            this.DateOfIssue = dateOfIssue;
            this.Degree = degree;
            // Denominations follows the same pattern as the other list members: a list of its own
            // item type, stored by reference, paired with a plain Current string.
            this.Denominations = denominations;
            this.CurrentDenomination = currentDenomination;
            this.FederalStatesOfNaturalPerson = federalStatesOfNaturalPerson;
            this.CurrentFederalStateOfNaturalPerson = currentFederalStateOfNaturalPerson;
            // IdentificationNumber is not limited here, although Validate reports values longer
            // than 25 characters.
            this.IdentificationNumber = identificationNumber;
            this.IssuingAuthority = issuingAuthority;
            this.JobTitles = jobTitles;
            this.CurrentJobTitle = currentJobTitle;
            this.MaritalStatuses = maritalStatuses;
            this.CurrentMaritalStatus = currentMaritalStatus;
            this.NamePrefix = namePrefix;
            this.Nationality = nationality;
            // PaperOfIdentity may be longer than 2 characters at this point; only Validate reports
            // it.
            this.PaperOfIdentity = paperOfIdentity;
            this.PensionInsuranceInstitute = pensionInsuranceInstitute;
            this.PlaceOfBirth = placeOfBirth;
            this.RegisterOfBirthsNumber = registerOfBirthsNumber;
            this.RegisterOfficeOfBirth = registerOfficeOfBirth;
            // SocialSecurityNumber has no length limit anywhere in this class, neither here nor in
            // Validate.
            this.SocialSecurityNumber = socialSecurityNumber;
            this.TitleOfNobility = titleOfNobility;
            // From here on the parameters mostly pair a history list with a Current string. The
            // constructor sets each one independently and does not check that the current value
            // appears in its list.
            this.CountriesOfHeadOffice = countriesOfHeadOffice;
            this.CurrentCountryOfHeadOffice = currentCountryOfHeadOffice;
            // DateOfMemorandumOfAssociation is one of the date members whose JSON form is handled
            // by SwaggerDateConverter and not by the default date handling.
            this.DateOfMemorandumOfAssociation = dateOfMemorandumOfAssociation;
            this.DistributionsOfProfit = distributionsOfProfit;
            this.CurrentDistributionOfProfit = currentDistributionOfProfit;
            this.EnterprisePurposes = enterprisePurposes;
            this.CurrentEnterprisePurpose = currentEnterprisePurpose;
            // The federal-state MAD list holds FederalStateMAD items, a different type from the
            // FederalState items used for the natural-person and legal-person lists.
            this.FederalStatesMadOfLegalPerson = federalStatesMadOfLegalPerson;
            // Unlike the other Current members, this one is an int?, so callers pass a number or
            // null rather than a string.
            this.CurrentFederalStateMadOfLegalPerson = currentFederalStateMadOfLegalPerson;
            this.FederalStatesOfLegalPerson = federalStatesOfLegalPerson;
            this.CurrentFederalStateOfLegalPerson = currentFederalStateOfLegalPerson;
            this.FiscalYears = fiscalYears;
            this.CurrentFiscalYear = currentFiscalYear;
            this.KindOfRegisterCourts = kindOfRegisterCourts;
            this.CurrentKindOfRegisterCourt = currentKindOfRegisterCourt;
            this.LocationsOfHeadOffice = locationsOfHeadOffice;
            this.CurrentLocationOfHeadOffice = currentLocationOfHeadOffice;
            this.NamesOfRegisterCourt = namesOfRegisterCourt;
            this.CurrentNameOfRegisterCourt = currentNameOfRegisterCourt;
            // RegistrationNumbers and CurrentRegistrationNumber can be set here, while
            // RegistrationDate and the registered company names have private setters and are not
            // parameters.
            this.RegistrationNumbers = registrationNumbers;
            this.CurrentRegistrationNumber = currentRegistrationNumber;
            // All five company-name list parameters share the CompanyName item type, so only their
            // position or name tells them apart. Passing them positionally in the wrong order
            // still compiles.
            this.ThreeLinedCompanyNamesFirstLine = threeLinedCompanyNamesFirstLine;
            this.CurrentThreeLinedCompanyNameFirstLine = currentThreeLinedCompanyNameFirstLine;
            this.ThreeLinedCompanyNamesSecondLine = threeLinedCompanyNamesSecondLine;
            this.CurrentThreeLinedCompanyNameSecondLine = currentThreeLinedCompanyNameSecondLine;
            this.ThreeLinedCompanyNamesThirdLine = threeLinedCompanyNamesThirdLine;
            this.CurrentThreeLinedCompanyNameThirdLine = currentThreeLinedCompanyNameThirdLine;
            this.TwoLinedCompanyNamesFirstLine = twoLinedCompanyNamesFirstLine;
            this.CurrentTwoLinedCompanyNameFirstLine = currentTwoLinedCompanyNameFirstLine;
            this.TwoLinedCompanyNamesSecondLine = twoLinedCompanyNamesSecondLine;
            this.CurrentTwoLinedCompanyNameSecondLine = currentTwoLinedCompanyNameSecondLine;
            // WindingUpDate and WindingUpProceedings are independent, and either may be set
            // without the other.
            this.WindingUpDate = windingUpDate;
            // WindingUpProceedings is the only enum-valued parameter. NationalRight, the other
            // enum member, has no parameter and must be set through its property.
            this.WindingUpProceedings = windingUpProceedings;
        }
        
        /// <summary>
        /// Gets or Sets ComplimentaryClose
        /// </summary>
        [DataMember(Name="complimentary_close", EmitDefaultValue=false)]
        public string ComplimentaryClose { get; set; }

        /// <summary>
        /// Gets or Sets CorrespondenceTitle
        /// </summary>
        [DataMember(Name="correspondence_title", EmitDefaultValue=false)]
        public string CorrespondenceTitle { get; set; }

        /// <summary>
        /// Gets or Sets Note
        /// </summary>
        [DataMember(Name="note", EmitDefaultValue=false)]
        public string Note { get; set; }

        /// <summary>
        /// Gets or Sets Salutation
        /// </summary>
        [DataMember(Name="salutation", EmitDefaultValue=false)]
        public string Salutation { get; set; }

        /// <summary>
        /// Gets or Sets AllFirstNames
        /// </summary>
        [DataMember(Name="all_first_names", EmitDefaultValue=false)]
        public string AllFirstNames { get; set; }

        /// <summary>
        /// Gets or Sets BirthName
        /// </summary>
        [DataMember(Name="birth_name", EmitDefaultValue=false)]
        public string BirthName { get; set; }

        /// <summary>
        /// Gets or Sets Considerations
        /// </summary>
        [DataMember(Name="considerations", EmitDefaultValue=false)]
        public List<Consideration> Considerations { get; set; }

        /// <summary>
        /// Gets or Sets CurrentConsideration
        /// </summary>
        [DataMember(Name="current_consideration", EmitDefaultValue=false)]
        public string CurrentConsideration { get; set; }

        /// <summary>
        /// Gets or Sets CountryOfBirth
        /// </summary>
        [DataMember(Name="country_of_birth", EmitDefaultValue=false)]
        public string CountryOfBirth { get; set; }

        /// <summary>
        /// Gets or Sets DateOfDeath
        /// </summary>
        [DataMember(Name="date_of_death", EmitDefaultValue=false)]
        [JsonConverter(typeof(SwaggerDateConverter))]
        public DateTime? DateOfDeath { get; set; }

        /// <summary>
        /// Gets or Sets DateOfExpiry
        /// </summary>
        [DataMember(Name="date_of_expiry", EmitDefaultValue=false)]
        [JsonConverter(typeof(SwaggerDateConverter))]
        public DateTime? DateOfExpiry { get; set; }

        /// <summary>
        /// Gets or Sets DateOfIssue
        /// </summary>
        [DataMember(Name="date_of_issue", EmitDefaultValue=false)]
        [JsonConverter(typeof(SwaggerDateConverter))]
        public DateTime? DateOfIssue { get; set; }

        /// <summary>
        /// Gets or Sets Degree
        /// </summary>
        [DataMember(Name="degree", EmitDefaultValue=false)]
        public string Degree { get; set; }

        /// <summary>
        /// Gets or Sets Denominations
        /// </summary>
        [DataMember(Name="denominations", EmitDefaultValue=false)]
        public List<Denomination> Denominations { get; set; }

        /// <summary>
        /// Gets or Sets CurrentDenomination
        /// </summary>
        [DataMember(Name="current_denomination", EmitDefaultValue=false)]
        public string CurrentDenomination { get; set; }

        /// <summary>
        /// Gets or Sets FederalStatesOfNaturalPerson
        /// </summary>
        [DataMember(Name="federal_states_of_natural_person", EmitDefaultValue=false)]
        public List<FederalState> FederalStatesOfNaturalPerson { get; set; }

        /// <summary>
        /// Gets or Sets CurrentFederalStateOfNaturalPerson
        /// </summary>
        [DataMember(Name="current_federal_state_of_natural_person", EmitDefaultValue=false)]
        public string CurrentFederalStateOfNaturalPerson { get; set; }

        /// <summary>
        /// Gets or Sets IdentificationNumber
        /// </summary>
        [DataMember(Name="identification_number", EmitDefaultValue=false)]
        public string IdentificationNumber { get; set; }

        /// <summary>
        /// Gets or Sets IssuingAuthority
        /// </summary>
        [DataMember(Name="issuing_authority", EmitDefaultValue=false)]
        public string IssuingAuthority { get; set; }

        /// <summary>
        /// Gets or Sets JobTitles
        /// </summary>
        [DataMember(Name="job_titles", EmitDefaultValue=false)]
        public List<JobTitle> JobTitles { get; set; }

        /// <summary>
        /// Gets or Sets CurrentJobTitle
        /// </summary>
        [DataMember(Name="current_job_title", EmitDefaultValue=false)]
        public string CurrentJobTitle { get; set; }

        /// <summary>
        /// Gets or Sets MaritalStatuses
        /// </summary>
        [DataMember(Name="marital_statuses", EmitDefaultValue=false)]
        public List<MaritalStatus> MaritalStatuses { get; set; }

        /// <summary>
        /// Gets or Sets CurrentMaritalStatus
        /// </summary>
        [DataMember(Name="current_marital_status", EmitDefaultValue=false)]
        public string CurrentMaritalStatus { get; set; }

        /// <summary>
        /// Gets or Sets NamePrefix
        /// </summary>
        [DataMember(Name="name_prefix", EmitDefaultValue=false)]
        public string NamePrefix { get; set; }

        /// <summary>
        /// Gets or Sets Nationality
        /// </summary>
        [DataMember(Name="nationality", EmitDefaultValue=false)]
        public string Nationality { get; set; }

        /// <summary>
        /// Gets or Sets PaperOfIdentity
        /// </summary>
        [DataMember(Name="paper_of_identity", EmitDefaultValue=false)]
        public string PaperOfIdentity { get; set; }

        /// <summary>
        /// Gets or Sets PensionInsuranceInstitute
        /// </summary>
        [DataMember(Name="pension_insurance_institute", EmitDefaultValue=false)]
        public string PensionInsuranceInstitute { get; set; }

        /// <summary>
        /// Gets or Sets PlaceOfBirth
        /// </summary>
        [DataMember(Name="place_of_birth", EmitDefaultValue=false)]
        public string PlaceOfBirth { get; set; }

        /// <summary>
        /// Gets or Sets RegisterOfBirthsNumber
        /// </summary>
        [DataMember(Name="register_of_births_number", EmitDefaultValue=false)]
        public string RegisterOfBirthsNumber { get; set; }

        /// <summary>
        /// Gets or Sets RegisterOfficeOfBirth
        /// </summary>
        [DataMember(Name="register_office_of_birth", EmitDefaultValue=false)]
        public string RegisterOfficeOfBirth { get; set; }

        /// <summary>
        /// Gets or Sets SocialSecurityNumber
        /// </summary>
        [DataMember(Name="social_security_number", EmitDefaultValue=false)]
        public string SocialSecurityNumber { get; set; }

        /// <summary>
        /// Gets or Sets TitleOfNobility
        /// </summary>
        [DataMember(Name="title_of_nobility", EmitDefaultValue=false)]
        public string TitleOfNobility { get; set; }

        /// <summary>
        /// Gets or Sets CodesOfClassificationOfEconomicActivities2008
        /// </summary>
        [DataMember(Name="codes_of_classification_of_economic_activities_2008", EmitDefaultValue=false)]
        public List<CodeOfClassificationOfEconomicActivities2008> CodesOfClassificationOfEconomicActivities2008 { get; private set; }

        /// <summary>
        /// Gets or Sets CurrentCodeOfClassificationOfEconomicActivities2008
        /// </summary>
        [DataMember(Name="current_code_of_classification_of_economic_activities_2008", EmitDefaultValue=false)]
        public string CurrentCodeOfClassificationOfEconomicActivities2008 { get; private set; }

        /// <summary>
        /// Gets or Sets DescriptionsOfClassificationOfEconomicActivities2008
        /// </summary>
        [DataMember(Name="descriptions_of_classification_of_economic_activities_2008", EmitDefaultValue=false)]
        public List<DescriptionOfClassificationOfEconomicActivities2008> DescriptionsOfClassificationOfEconomicActivities2008 { get; private set; }

        /// <summary>
        /// Gets or Sets CurrentDescriptionOfClassificationOfEconomicActivities2008
        /// </summary>
        [DataMember(Name="current_description_of_classification_of_economic_activities_2008", EmitDefaultValue=false)]
        public string CurrentDescriptionOfClassificationOfEconomicActivities2008 { get; private set; }

        /// <summary>
        /// Gets or Sets MadCodesOfClassificationOfEconomicActivities2008
        /// </summary>
        [DataMember(Name="mad_codes_of_classification_of_economic_activities_2008", EmitDefaultValue=false)]
        public List<MADCodeOfClassificationOfEconomicActivities2008> MadCodesOfClassificationOfEconomicActivities2008 { get; private set; }

        /// <summary>
        /// Gets or Sets CurrentMadCodeOfClassificationOfEconomicActivities2008
        /// </summary>
        [DataMember(Name="current_mad_code_of_classification_of_economic_activities_2008", EmitDefaultValue=false)]
        public string CurrentMadCodeOfClassificationOfEconomicActivities2008 { get; private set; }

        /// <summary>
        /// Gets or Sets CodesOfClassificationOfEconomicActivities2003
        /// </summary>
        [DataMember(Name="codes_of_classification_of_economic_activities_2003", EmitDefaultValue=false)]
        public List<CodeOfClassificationOfEconomicActivities2003> CodesOfClassificationOfEconomicActivities2003 { get; private set; }

        /// <summary>
        /// Gets or Sets CurrentCodeOfClassificationOfEconomicActivities2003
        /// </summary>
        [DataMember(Name="current_code_of_classification_of_economic_activities_2003", EmitDefaultValue=false)]
        public string CurrentCodeOfClassificationOfEconomicActivities2003 { get; private set; }

        /// <summary>
        /// Gets or Sets DescriptionsOfClassificationOfEconomicActivities2003
        /// </summary>
        [DataMember(Name="descriptions_of_classification_of_economic_activities_2003", EmitDefaultValue=false)]
        public List<DescriptionOfClassificationOfEconomicActivities2003> DescriptionsOfClassificationOfEconomicActivities2003 { get; private set; }

        /// <summary>
        /// Gets or Sets CurrentDescriptionOfClassificationOfEconomicActivities2003
        /// </summary>
        [DataMember(Name="current_description_of_classification_of_economic_activities_2003", EmitDefaultValue=false)]
        public string CurrentDescriptionOfClassificationOfEconomicActivities2003 { get; private set; }

        /// <summary>
        /// Gets or Sets MadCodesOfClassificationOfEconomicActivities2003
        /// </summary>
        [DataMember(Name="mad_codes_of_classification_of_economic_activities_2003", EmitDefaultValue=false)]
        public List<MADCodeOfClassificationOfEconomicActivities2003> MadCodesOfClassificationOfEconomicActivities2003 { get; private set; }

        /// <summary>
        /// Gets or Sets CurrentMadCodeOfClassificationOfEconomicActivities2003
        /// </summary>
        [DataMember(Name="current_mad_code_of_classification_of_economic_activities_2003", EmitDefaultValue=false)]
        public string CurrentMadCodeOfClassificationOfEconomicActivities2003 { get; private set; }

        /// <summary>
        /// Gets or Sets CountriesOfHeadOffice
        /// </summary>
        [DataMember(Name="countries_of_head_office", EmitDefaultValue=false)]
        public List<CountryOfHeadOffice> CountriesOfHeadOffice { get; set; }

        /// <summary>
        /// Gets or Sets CurrentCountryOfHeadOffice
        /// </summary>
        [DataMember(Name="current_country_of_head_office", EmitDefaultValue=false)]
        public string CurrentCountryOfHeadOffice { get; set; }

        /// <summary>
        /// Gets or Sets DateOfMemorandumOfAssociation
        /// </summary>
        [DataMember(Name="date_of_memorandum_of_association", EmitDefaultValue=false)]
        [JsonConverter(typeof(SwaggerDateConverter))]
        public DateTime? DateOfMemorandumOfAssociation { get; set; }

        /// <summary>
        /// Gets or Sets DistributionsOfProfit
        /// </summary>
        [DataMember(Name="distributions_of_profit", EmitDefaultValue=false)]
        public List<DistributionOfProfit> DistributionsOfProfit { get; set; }

        /// <summary>
        /// Gets or Sets CurrentDistributionOfProfit
        /// </summary>
        [DataMember(Name="current_distribution_of_profit", EmitDefaultValue=false)]
        public string CurrentDistributionOfProfit { get; set; }

        /// <summary>
        /// Gets or Sets EnterprisePurposes
        /// </summary>
        [DataMember(Name="enterprise_purposes", EmitDefaultValue=false)]
        public List<EnterprisePurpose> EnterprisePurposes { get; set; }

        /// <summary>
        /// Gets or Sets CurrentEnterprisePurpose
        /// </summary>
        [DataMember(Name="current_enterprise_purpose", EmitDefaultValue=false)]
        public string CurrentEnterprisePurpose { get; set; }

        /// <summary>
        /// Gets or Sets FederalStatesMadOfLegalPerson
        /// </summary>
        [DataMember(Name="federal_states_mad_of_legal_person", EmitDefaultValue=false)]
        public List<FederalStateMAD> FederalStatesMadOfLegalPerson { get; set; }

        /// <summary>
        /// Gets or Sets CurrentFederalStateMadOfLegalPerson
        /// </summary>
        [DataMember(Name="current_federal_state_mad_of_legal_person", EmitDefaultValue=false)]
        public int? CurrentFederalStateMadOfLegalPerson { get; set; }

        /// <summary>
        /// Gets or Sets FederalStatesOfLegalPerson
        /// </summary>
        [DataMember(Name="federal_states_of_legal_person", EmitDefaultValue=false)]
        public List<FederalState> FederalStatesOfLegalPerson { get; set; }

        /// <summary>
        /// Gets or Sets CurrentFederalStateOfLegalPerson
        /// </summary>
        [DataMember(Name="current_federal_state_of_legal_person", EmitDefaultValue=false)]
        public string CurrentFederalStateOfLegalPerson { get; set; }

        /// <summary>
        /// Gets or Sets FiscalYears
        /// </summary>
        [DataMember(Name="fiscal_years", EmitDefaultValue=false)]
        public List<FiscalYear> FiscalYears { get; set; }

        /// <summary>
        /// Gets or Sets CurrentFiscalYear
        /// </summary>
        [DataMember(Name="current_fiscal_year", EmitDefaultValue=false)]
        public string CurrentFiscalYear { get; set; }

        /// <summary>
        /// Gets or Sets KindOfRegisterCourts
        /// </summary>
        [DataMember(Name="kind_of_register_courts", EmitDefaultValue=false)]
        public List<KindOfRegisterCourt> KindOfRegisterCourts { get; set; }

        /// <summary>
        /// Gets or Sets CurrentKindOfRegisterCourt
        /// </summary>
        [DataMember(Name="current_kind_of_register_court", EmitDefaultValue=false)]
        public string CurrentKindOfRegisterCourt { get; set; }

        /// <summary>
        /// Gets or Sets LocationsOfHeadOffice
        /// </summary>
        [DataMember(Name="locations_of_head_office", EmitDefaultValue=false)]
        public List<LocationOfHeadOffice> LocationsOfHeadOffice { get; set; }

        /// <summary>
        /// Gets or Sets CurrentLocationOfHeadOffice
        /// </summary>
        [DataMember(Name="current_location_of_head_office", EmitDefaultValue=false)]
        public string CurrentLocationOfHeadOffice { get; set; }

        /// <summary>
        /// Gets or Sets NamesOfRegisterCourt
        /// </summary>
        [DataMember(Name="names_of_register_court", EmitDefaultValue=false)]
        public List<NameOfRegisterCourt> NamesOfRegisterCourt { get; set; }

        /// <summary>
        /// Gets or Sets CurrentNameOfRegisterCourt
        /// </summary>
        [DataMember(Name="current_name_of_register_court", EmitDefaultValue=false)]
        public string CurrentNameOfRegisterCourt { get; set; }

        /// <summary>
        /// Gets or Sets RegisteredCompanyNames
        /// </summary>
        [DataMember(Name="registered_company_names", EmitDefaultValue=false)]
        public List<RegisteredCompanyName> RegisteredCompanyNames { get; private set; }

        /// <summary>
        /// Gets or Sets CurrentRegisteredCompanyName
        /// </summary>
        [DataMember(Name="current_registered_company_name", EmitDefaultValue=false)]
        public string CurrentRegisteredCompanyName { get; private set; }

        /// <summary>
        /// Gets or Sets RegistrationDate
        /// </summary>
        [DataMember(Name="registration_date", EmitDefaultValue=false)]
        [JsonConverter(typeof(SwaggerDateConverter))]
        public DateTime? RegistrationDate { get; private set; }

        /// <summary>
        /// Gets or Sets RegistrationNumbers
        /// </summary>
        [DataMember(Name="registration_numbers", EmitDefaultValue=false)]
        public List<RegistrationNumber> RegistrationNumbers { get; set; }

        /// <summary>
        /// Gets or Sets CurrentRegistrationNumber
        /// </summary>
        [DataMember(Name="current_registration_number", EmitDefaultValue=false)]
        public string CurrentRegistrationNumber { get; set; }

        /// <summary>
        /// Gets or Sets ThreeLinedCompanyNamesFirstLine
        /// </summary>
        [DataMember(Name="three_lined_company_names_first_line", EmitDefaultValue=false)]
        public List<CompanyName> ThreeLinedCompanyNamesFirstLine { get; set; }

        /// <summary>
        /// Gets or Sets CurrentThreeLinedCompanyNameFirstLine
        /// </summary>
        [DataMember(Name="current_three_lined_company_name_first_line", EmitDefaultValue=false)]
        public string CurrentThreeLinedCompanyNameFirstLine { get; set; }

        /// <summary>
        /// Gets or Sets ThreeLinedCompanyNamesSecondLine
        /// </summary>
        [DataMember(Name="three_lined_company_names_second_line", EmitDefaultValue=false)]
        public List<CompanyName> ThreeLinedCompanyNamesSecondLine { get; set; }

        /// <summary>
        /// Gets or Sets CurrentThreeLinedCompanyNameSecondLine
        /// </summary>
        [DataMember(Name="current_three_lined_company_name_second_line", EmitDefaultValue=false)]
        public string CurrentThreeLinedCompanyNameSecondLine { get; set; }

        /// <summary>
        /// Gets or Sets ThreeLinedCompanyNamesThirdLine
        /// </summary>
        [DataMember(Name="three_lined_company_names_third_line", EmitDefaultValue=false)]
        public List<CompanyName> ThreeLinedCompanyNamesThirdLine { get; set; }

        /// <summary>
        /// Gets or Sets CurrentThreeLinedCompanyNameThirdLine
        /// </summary>
        [DataMember(Name="current_three_lined_company_name_third_line", EmitDefaultValue=false)]
        public string CurrentThreeLinedCompanyNameThirdLine { get; set; }

        /// <summary>
        /// Gets or Sets TwoLinedCompanyNamesFirstLine
        /// </summary>
        [DataMember(Name="two_lined_company_names_first_line", EmitDefaultValue=false)]
        public List<CompanyName> TwoLinedCompanyNamesFirstLine { get; set; }

        /// <summary>
        /// Gets or Sets CurrentTwoLinedCompanyNameFirstLine
        /// </summary>
        [DataMember(Name="current_two_lined_company_name_first_line", EmitDefaultValue=false)]
        public string CurrentTwoLinedCompanyNameFirstLine { get; set; }

        /// <summary>
        /// Gets or Sets TwoLinedCompanyNamesSecondLine
        /// </summary>
        [DataMember(Name="two_lined_company_names_second_line", EmitDefaultValue=false)]
        public List<CompanyName> TwoLinedCompanyNamesSecondLine { get; set; }

        /// <summary>
        /// Gets or Sets CurrentTwoLinedCompanyNameSecondLine
        /// </summary>
        [DataMember(Name="current_two_lined_company_name_second_line", EmitDefaultValue=false)]
        public string CurrentTwoLinedCompanyNameSecondLine { get; set; }

        /// <summary>
        /// Gets or Sets WindingUpDate
        /// </summary>
        [DataMember(Name="winding_up_date", EmitDefaultValue=false)]
        [JsonConverter(typeof(SwaggerDateConverter))]
        public DateTime? WindingUpDate { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Builds a multi-line dump with one "Name: value" line per member, framed by a header
            // line and a closing brace. StringBuilder.Append with a null argument appends nothing,
            // so an unset member prints as its label followed directly by a newline.
            var sb = new StringBuilder();
            // The header text is a fixed literal and does not follow the runtime type, so an
            // instance of a derived class still prints as class Detail.
            sb.Append("class Detail {\n");
            sb.Append("  ComplimentaryClose: ").Append(ComplimentaryClose).Append("\n");
            sb.Append("  CorrespondenceTitle: ").Append(CorrespondenceTitle).Append("\n");
            // NationalRight is printed third, not in its declaration order. A nullable enum prints
            // its member name, such as DE, or nothing when it is null.
            sb.Append("  NationalRight: ").Append(NationalRight).Append("\n");
            sb.Append("  Note: ").Append(Note).Append("\n");
            sb.Append("  Salutation: ").Append(Salutation).Append("\n");
            sb.Append("  AllFirstNames: ").Append(AllFirstNames).Append("\n");
            sb.Append("  BirthName: ").Append(BirthName).Append("\n");
            // List members print through List<T>.ToString, which gives the list's type name and
            // not its items. Two lists with different contents therefore print the same line, and
            // only the Current strings show readable values.
            sb.Append("  Considerations: ").Append(Considerations).Append("\n");
            sb.Append("  CurrentConsideration: ").Append(CurrentConsideration).Append("\n");
            sb.Append("  CountryOfBirth: ").Append(CountryOfBirth).Append("\n");
            // Nullable dates are formatted by DateTime.ToString with the current culture, so this
            // text varies with machine settings, unlike the ToJson output.
            sb.Append("  DateOfDeath: ").Append(DateOfDeath).Append("\n");
            sb.Append("  DateOfExpiry: ").Append(DateOfExpiry).Append("\n");
            sb.Append("  DateOfIssue: ").Append(DateOfIssue).Append("\n");
            sb.Append("  Degree: ").Append(Degree).Append("\n");
            sb.Append("  Denominations: ").Append(Denominations).Append("\n");
            sb.Append("  CurrentDenomination: ").Append(CurrentDenomination).Append("\n");
            sb.Append("  FederalStatesOfNaturalPerson: ").Append(FederalStatesOfNaturalPerson).Append("\n");
            sb.Append("  CurrentFederalStateOfNaturalPerson: ").Append(CurrentFederalStateOfNaturalPerson).Append("\n");
            sb.Append("  IdentificationNumber: ").Append(IdentificationNumber).Append("\n");
            sb.Append("  IssuingAuthority: ").Append(IssuingAuthority).Append("\n");
            sb.Append("  JobTitles: ").Append(JobTitles).Append("\n");
            sb.Append("  CurrentJobTitle: ").Append(CurrentJobTitle).Append("\n");
            sb.Append("  MaritalStatuses: ").Append(MaritalStatuses).Append("\n");
            sb.Append("  CurrentMaritalStatus: ").Append(CurrentMaritalStatus).Append("\n");
            sb.Append("  NamePrefix: ").Append(NamePrefix).Append("\n");
            sb.Append("  Nationality: ").Append(Nationality).Append("\n");
            sb.Append("  PaperOfIdentity: ").Append(PaperOfIdentity).Append("\n");
            sb.Append("  PensionInsuranceInstitute: ").Append(PensionInsuranceInstitute).Append("\n");
            sb.Append("  PlaceOfBirth: ").Append(PlaceOfBirth).Append("\n");
            sb.Append("  RegisterOfBirthsNumber: ").Append(RegisterOfBirthsNumber).Append("\n");
            sb.Append("  RegisterOfficeOfBirth: ").Append(RegisterOfficeOfBirth).Append("\n");
            sb.Append("  SocialSecurityNumber: ").Append(SocialSecurityNumber).Append("\n");
            sb.Append("  TitleOfNobility: ").Append(TitleOfNobility).Append("\n");
            // Members with private setters are printed as well, so the dump covers every member
            // that Equals and GetHashCode look at.
            sb.Append("  CodesOfClassificationOfEconomicActivities2008: ").Append(CodesOfClassificationOfEconomicActivities2008).Append("\n");
            sb.Append("  CurrentCodeOfClassificationOfEconomicActivities2008: ").Append(CurrentCodeOfClassificationOfEconomicActivities2008).Append("\n");
            sb.Append("  DescriptionsOfClassificationOfEconomicActivities2008: ").Append(DescriptionsOfClassificationOfEconomicActivities2008).Append("\n");
            sb.Append("  CurrentDescriptionOfClassificationOfEconomicActivities2008: ").Append(CurrentDescriptionOfClassificationOfEconomicActivities2008).Append("\n");
            sb.Append("  MadCodesOfClassificationOfEconomicActivities2008: ").Append(MadCodesOfClassificationOfEconomicActivities2008).Append("\n");
            sb.Append("  CurrentMadCodeOfClassificationOfEconomicActivities2008: ").Append(CurrentMadCodeOfClassificationOfEconomicActivities2008).Append("\n");
            sb.Append("  CodesOfClassificationOfEconomicActivities2003: ").Append(CodesOfClassificationOfEconomicActivities2003).Append("\n");
            sb.Append("  CurrentCodeOfClassificationOfEconomicActivities2003: ").Append(CurrentCodeOfClassificationOfEconomicActivities2003).Append("\n");
            sb.Append("  DescriptionsOfClassificationOfEconomicActivities2003: ").Append(DescriptionsOfClassificationOfEconomicActivities2003).Append("\n");
            sb.Append("  CurrentDescriptionOfClassificationOfEconomicActivities2003: ").Append(CurrentDescriptionOfClassificationOfEconomicActivities2003).Append("\n");
            sb.Append("  MadCodesOfClassificationOfEconomicActivities2003: ").Append(MadCodesOfClassificationOfEconomicActivities2003).Append("\n");
            sb.Append("  CurrentMadCodeOfClassificationOfEconomicActivities2003: ").Append(CurrentMadCodeOfClassificationOfEconomicActivities2003).Append("\n");
            sb.Append("  CountriesOfHeadOffice: ").Append(CountriesOfHeadOffice).Append("\n");
            sb.Append("  CurrentCountryOfHeadOffice: ").Append(CurrentCountryOfHeadOffice).Append("\n");
            // DateOfMemorandumOfAssociation is culture-formatted here, like the other dates, and
            // not through the JSON date converter.
            sb.Append("  DateOfMemorandumOfAssociation: ").Append(DateOfMemorandumOfAssociation).Append("\n");
            sb.Append("  DistributionsOfProfit: ").Append(DistributionsOfProfit).Append("\n");
            sb.Append("  CurrentDistributionOfProfit: ").Append(CurrentDistributionOfProfit).Append("\n");
            sb.Append("  EnterprisePurposes: ").Append(EnterprisePurposes).Append("\n");
            sb.Append("  CurrentEnterprisePurpose: ").Append(CurrentEnterprisePurpose).Append("\n");
            sb.Append("  FederalStatesMadOfLegalPerson: ").Append(FederalStatesMadOfLegalPerson).Append("\n");
            // This int? member prints its number, or nothing when it is null.
            sb.Append("  CurrentFederalStateMadOfLegalPerson: ").Append(CurrentFederalStateMadOfLegalPerson).Append("\n");
            sb.Append("  FederalStatesOfLegalPerson: ").Append(FederalStatesOfLegalPerson).Append("\n");
            sb.Append("  CurrentFederalStateOfLegalPerson: ").Append(CurrentFederalStateOfLegalPerson).Append("\n");
            sb.Append("  FiscalYears: ").Append(FiscalYears).Append("\n");
            sb.Append("  CurrentFiscalYear: ").Append(CurrentFiscalYear).Append("\n");
            sb.Append("  KindOfRegisterCourts: ").Append(KindOfRegisterCourts).Append("\n");
            sb.Append("  CurrentKindOfRegisterCourt: ").Append(CurrentKindOfRegisterCourt).Append("\n");
            sb.Append("  LocationsOfHeadOffice: ").Append(LocationsOfHeadOffice).Append("\n");
            sb.Append("  CurrentLocationOfHeadOffice: ").Append(CurrentLocationOfHeadOffice).Append("\n");
            sb.Append("  NamesOfRegisterCourt: ").Append(NamesOfRegisterCourt).Append("\n");
            sb.Append("  CurrentNameOfRegisterCourt: ").Append(CurrentNameOfRegisterCourt).Append("\n");
            sb.Append("  RegisteredCompanyNames: ").Append(RegisteredCompanyNames).Append("\n");
            sb.Append("  CurrentRegisteredCompanyName: ").Append(CurrentRegisteredCompanyName).Append("\n");
            // RegistrationDate prints the same way as the other nullable dates, through the
            // current culture.
            sb.Append("  RegistrationDate: ").Append(RegistrationDate).Append("\n");
            sb.Append("  RegistrationNumbers: ").Append(RegistrationNumbers).Append("\n");
            sb.Append("  CurrentRegistrationNumber: ").Append(CurrentRegistrationNumber).Append("\n");
            // Each company-name list prints only its type name, so the first, second and third
            // lines can be told apart only by their labels.
            sb.Append("  ThreeLinedCompanyNamesFirstLine: ").Append(ThreeLinedCompanyNamesFirstLine).Append("\n");
            sb.Append("  CurrentThreeLinedCompanyNameFirstLine: ").Append(CurrentThreeLinedCompanyNameFirstLine).Append("\n");
            sb.Append("  ThreeLinedCompanyNamesSecondLine: ").Append(ThreeLinedCompanyNamesSecondLine).Append("\n");
            sb.Append("  CurrentThreeLinedCompanyNameSecondLine: ").Append(CurrentThreeLinedCompanyNameSecondLine).Append("\n");
            sb.Append("  ThreeLinedCompanyNamesThirdLine: ").Append(ThreeLinedCompanyNamesThirdLine).Append("\n");
            sb.Append("  CurrentThreeLinedCompanyNameThirdLine: ").Append(CurrentThreeLinedCompanyNameThirdLine).Append("\n");
            sb.Append("  TwoLinedCompanyNamesFirstLine: ").Append(TwoLinedCompanyNamesFirstLine).Append("\n");
            sb.Append("  CurrentTwoLinedCompanyNameFirstLine: ").Append(CurrentTwoLinedCompanyNameFirstLine).Append("\n");
            sb.Append("  TwoLinedCompanyNamesSecondLine: ").Append(TwoLinedCompanyNamesSecondLine).Append("\n");
            sb.Append("  CurrentTwoLinedCompanyNameSecondLine: ").Append(CurrentTwoLinedCompanyNameSecondLine).Append("\n");
            sb.Append("  WindingUpDate: ").Append(WindingUpDate).Append("\n");
            // WindingUpProceedings prints its enum member name, for example INLIQ, rather than its
            // numeric value.
            sb.Append("  WindingUpProceedings: ").Append(WindingUpProceedings).Append("\n");
            sb.Append("}\n");
            // The returned text ends with a newline after the closing brace.
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Serializes the object with indentation through Newtonsoft.Json. Because of
            // DataContract, the output uses the DataMember names, such as national_right, and
            // leaves out null members. The enums are written as their EnumMember strings through
            // StringEnumConverter, and the date members go through SwaggerDateConverter.
            // Private-set members are read through their getters and so appear as well. The method
            // is virtual, so a derived type can replace the output.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // Any argument that is not a Detail, including null, becomes null through the as cast
            // and so compares unequal. An instance of a derived class is cast and then compared
            // member by member.
            return this.Equals(input as Detail);
        }

        /// <summary>
        /// Returns true if Detail instances are equal
        /// </summary>
        /// <param name="input">Instance of Detail to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(Detail input)
        {
            // A null argument is never equal. There is no reference-equality shortcut, so
            // comparing an instance with itself still walks through every member.
            if (input == null)
                return false;

            // Compares every member, including the private-set ones, and stops at the first
            // mismatch because && short-circuits. Two scalars match when both are null or both
            // hold equal values; for strings, == already compares contents ordinally and
            // case-sensitively. Two lists match when they are the same reference or both null.
            // They also match when both are non-null and SequenceEqual returns true, which needs
            // equal counts and equal items in the same order under the item type's default
            // equality. So a null list never equals an empty list, and [a, b] never equals [b, a].
            return 
                (
                    this.ComplimentaryClose == input.ComplimentaryClose ||
                    (this.ComplimentaryClose != null &&
                    this.ComplimentaryClose.Equals(input.ComplimentaryClose))
                ) && 
                (
                    this.CorrespondenceTitle == input.CorrespondenceTitle ||
                    (this.CorrespondenceTitle != null &&
                    this.CorrespondenceTitle.Equals(input.CorrespondenceTitle))
                ) && 
                (
                    this.NationalRight == input.NationalRight ||
                    (this.NationalRight != null &&
                    this.NationalRight.Equals(input.NationalRight))
                ) && 
                (
                    this.Note == input.Note ||
                    (this.Note != null &&
                    this.Note.Equals(input.Note))
                ) && 
                (
                    this.Salutation == input.Salutation ||
                    (this.Salutation != null &&
                    this.Salutation.Equals(input.Salutation))
                ) && 
                (
                    this.AllFirstNames == input.AllFirstNames ||
                    (this.AllFirstNames != null &&
                    this.AllFirstNames.Equals(input.AllFirstNames))
                ) && 
                (
                    this.BirthName == input.BirthName ||
                    (this.BirthName != null &&
                    this.BirthName.Equals(input.BirthName))
                ) && 
                (
                    this.Considerations == input.Considerations ||
                    this.Considerations != null &&
                    input.Considerations != null &&
                    this.Considerations.SequenceEqual(input.Considerations)
                ) && 
                (
                    this.CurrentConsideration == input.CurrentConsideration ||
                    (this.CurrentConsideration != null &&
                    this.CurrentConsideration.Equals(input.CurrentConsideration))
                ) && 
                (
                    this.CountryOfBirth == input.CountryOfBirth ||
                    (this.CountryOfBirth != null &&
                    this.CountryOfBirth.Equals(input.CountryOfBirth))
                ) && 
                (
                    this.DateOfDeath == input.DateOfDeath ||
                    (this.DateOfDeath != null &&
                    this.DateOfDeath.Equals(input.DateOfDeath))
                ) && 
                (
                    this.DateOfExpiry == input.DateOfExpiry ||
                    (this.DateOfExpiry != null &&
                    this.DateOfExpiry.Equals(input.DateOfExpiry))
                ) && 
                (
                    this.DateOfIssue == input.DateOfIssue ||
                    (this.DateOfIssue != null &&
                    this.DateOfIssue.Equals(input.DateOfIssue))
                ) && 
                (
                    this.Degree == input.Degree ||
                    (this.Degree != null &&
                    this.Degree.Equals(input.Degree))
                ) && 
                (
                    this.Denominations == input.Denominations ||
                    this.Denominations != null &&
                    input.Denominations != null &&
                    this.Denominations.SequenceEqual(input.Denominations)
                ) && 
                (
                    this.CurrentDenomination == input.CurrentDenomination ||
                    (this.CurrentDenomination != null &&
                    this.CurrentDenomination.Equals(input.CurrentDenomination))
                ) && 
                (
                    this.FederalStatesOfNaturalPerson == input.FederalStatesOfNaturalPerson ||
                    this.FederalStatesOfNaturalPerson != null &&
                    input.FederalStatesOfNaturalPerson != null &&
                    this.FederalStatesOfNaturalPerson.SequenceEqual(input.FederalStatesOfNaturalPerson)
                ) && 
                (
                    this.CurrentFederalStateOfNaturalPerson == input.CurrentFederalStateOfNaturalPerson ||
                    (this.CurrentFederalStateOfNaturalPerson != null &&
                    this.CurrentFederalStateOfNaturalPerson.Equals(input.CurrentFederalStateOfNaturalPerson))
                ) && 
                (
                    this.IdentificationNumber == input.IdentificationNumber ||
                    (this.IdentificationNumber != null &&
                    this.IdentificationNumber.Equals(input.IdentificationNumber))
                ) && 
                (
                    this.IssuingAuthority == input.IssuingAuthority ||
                    (this.IssuingAuthority != null &&
                    this.IssuingAuthority.Equals(input.IssuingAuthority))
                ) && 
                (
                    this.JobTitles == input.JobTitles ||
                    this.JobTitles != null &&
                    input.JobTitles != null &&
                    this.JobTitles.SequenceEqual(input.JobTitles)
                ) && 
                (
                    this.CurrentJobTitle == input.CurrentJobTitle ||
                    (this.CurrentJobTitle != null &&
                    this.CurrentJobTitle.Equals(input.CurrentJobTitle))
                ) && 
                (
                    this.MaritalStatuses == input.MaritalStatuses ||
                    this.MaritalStatuses != null &&
                    input.MaritalStatuses != null &&
                    this.MaritalStatuses.SequenceEqual(input.MaritalStatuses)
                ) && 
                (
                    this.CurrentMaritalStatus == input.CurrentMaritalStatus ||
                    (this.CurrentMaritalStatus != null &&
                    this.CurrentMaritalStatus.Equals(input.CurrentMaritalStatus))
                ) && 
                (
                    this.NamePrefix == input.NamePrefix ||
                    (this.NamePrefix != null &&
                    this.NamePrefix.Equals(input.NamePrefix))
                ) && 
                (
                    this.Nationality == input.Nationality ||
                    (this.Nationality != null &&
                    this.Nationality.Equals(input.Nationality))
                ) && 
                (
                    this.PaperOfIdentity == input.PaperOfIdentity ||
                    (this.PaperOfIdentity != null &&
                    this.PaperOfIdentity.Equals(input.PaperOfIdentity))
                ) && 
                (
                    this.PensionInsuranceInstitute == input.PensionInsuranceInstitute ||
                    (this.PensionInsuranceInstitute != null &&
                    this.PensionInsuranceInstitute.Equals(input.PensionInsuranceInstitute))
                ) && 
                (
                    this.PlaceOfBirth == input.PlaceOfBirth ||
                    (this.PlaceOfBirth != null &&
                    this.PlaceOfBirth.Equals(input.PlaceOfBirth))
                ) && 
                (
                    this.RegisterOfBirthsNumber == input.RegisterOfBirthsNumber ||
                    (this.RegisterOfBirthsNumber != null &&
                    this.RegisterOfBirthsNumber.Equals(input.RegisterOfBirthsNumber))
                ) && 
                (
                    this.RegisterOfficeOfBirth == input.RegisterOfficeOfBirth ||
                    (this.RegisterOfficeOfBirth != null &&
                    this.RegisterOfficeOfBirth.Equals(input.RegisterOfficeOfBirth))
                ) && 
                (
                    this.SocialSecurityNumber == input.SocialSecurityNumber ||
                    (this.SocialSecurityNumber != null &&
                    this.SocialSecurityNumber.Equals(input.SocialSecurityNumber))
                ) && 
                (
                    this.TitleOfNobility == input.TitleOfNobility ||
                    (this.TitleOfNobility != null &&
                    this.TitleOfNobility.Equals(input.TitleOfNobility))
                ) && 
                (
                    this.CodesOfClassificationOfEconomicActivities2008 == input.CodesOfClassificationOfEconomicActivities2008 ||
                    this.CodesOfClassificationOfEconomicActivities2008 != null &&
                    input.CodesOfClassificationOfEconomicActivities2008 != null &&
                    this.CodesOfClassificationOfEconomicActivities2008.SequenceEqual(input.CodesOfClassificationOfEconomicActivities2008)
                ) && 
                (
                    this.CurrentCodeOfClassificationOfEconomicActivities2008 == input.CurrentCodeOfClassificationOfEconomicActivities2008 ||
                    (this.CurrentCodeOfClassificationOfEconomicActivities2008 != null &&
                    this.CurrentCodeOfClassificationOfEconomicActivities2008.Equals(input.CurrentCodeOfClassificationOfEconomicActivities2008))
                ) && 
                (
                    this.DescriptionsOfClassificationOfEconomicActivities2008 == input.DescriptionsOfClassificationOfEconomicActivities2008 ||
                    this.DescriptionsOfClassificationOfEconomicActivities2008 != null &&
                    input.DescriptionsOfClassificationOfEconomicActivities2008 != null &&
                    this.DescriptionsOfClassificationOfEconomicActivities2008.SequenceEqual(input.DescriptionsOfClassificationOfEconomicActivities2008)
                ) && 
                (
                    this.CurrentDescriptionOfClassificationOfEconomicActivities2008 == input.CurrentDescriptionOfClassificationOfEconomicActivities2008 ||
                    (this.CurrentDescriptionOfClassificationOfEconomicActivities2008 != null &&
                    this.CurrentDescriptionOfClassificationOfEconomicActivities2008.Equals(input.CurrentDescriptionOfClassificationOfEconomicActivities2008))
                ) && 
                (
                    this.MadCodesOfClassificationOfEconomicActivities2008 == input.MadCodesOfClassificationOfEconomicActivities2008 ||
                    this.MadCodesOfClassificationOfEconomicActivities2008 != null &&
                    input.MadCodesOfClassificationOfEconomicActivities2008 != null &&
                    this.MadCodesOfClassificationOfEconomicActivities2008.SequenceEqual(input.MadCodesOfClassificationOfEconomicActivities2008)
                ) && 
                (
                    this.CurrentMadCodeOfClassificationOfEconomicActivities2008 == input.CurrentMadCodeOfClassificationOfEconomicActivities2008 ||
                    (this.CurrentMadCodeOfClassificationOfEconomicActivities2008 != null &&
                    this.CurrentMadCodeOfClassificationOfEconomicActivities2008.Equals(input.CurrentMadCodeOfClassificationOfEconomicActivities2008))
                ) && 
                (
                    this.CodesOfClassificationOfEconomicActivities2003 == input.CodesOfClassificationOfEconomicActivities2003 ||
                    this.CodesOfClassificationOfEconomicActivities2003 != null &&
                    input.CodesOfClassificationOfEconomicActivities2003 != null &&
                    this.CodesOfClassificationOfEconomicActivities2003.SequenceEqual(input.CodesOfClassificationOfEconomicActivities2003)
                ) && 
                (
                    this.CurrentCodeOfClassificationOfEconomicActivities2003 == input.CurrentCodeOfClassificationOfEconomicActivities2003 ||
                    (this.CurrentCodeOfClassificationOfEconomicActivities2003 != null &&
                    this.CurrentCodeOfClassificationOfEconomicActivities2003.Equals(input.CurrentCodeOfClassificationOfEconomicActivities2003))
                ) && 
                (
                    this.DescriptionsOfClassificationOfEconomicActivities2003 == input.DescriptionsOfClassificationOfEconomicActivities2003 ||
                    this.DescriptionsOfClassificationOfEconomicActivities2003 != null &&
                    input.DescriptionsOfClassificationOfEconomicActivities2003 != null &&
                    this.DescriptionsOfClassificationOfEconomicActivities2003.SequenceEqual(input.DescriptionsOfClassificationOfEconomicActivities2003)
                ) && 
                (
                    this.CurrentDescriptionOfClassificationOfEconomicActivities2003 == input.CurrentDescriptionOfClassificationOfEconomicActivities2003 ||
                    (this.CurrentDescriptionOfClassificationOfEconomicActivities2003 != null &&
                    this.CurrentDescriptionOfClassificationOfEconomicActivities2003.Equals(input.CurrentDescriptionOfClassificationOfEconomicActivities2003))
                ) && 
                (
                    this.MadCodesOfClassificationOfEconomicActivities2003 == input.MadCodesOfClassificationOfEconomicActivities2003 ||
                    this.MadCodesOfClassificationOfEconomicActivities2003 != null &&
                    input.MadCodesOfClassificationOfEconomicActivities2003 != null &&
                    this.MadCodesOfClassificationOfEconomicActivities2003.SequenceEqual(input.MadCodesOfClassificationOfEconomicActivities2003)
                ) && 
                (
                    this.CurrentMadCodeOfClassificationOfEconomicActivities2003 == input.CurrentMadCodeOfClassificationOfEconomicActivities2003 ||
                    (this.CurrentMadCodeOfClassificationOfEconomicActivities2003 != null &&
                    this.CurrentMadCodeOfClassificationOfEconomicActivities2003.Equals(input.CurrentMadCodeOfClassificationOfEconomicActivities2003))
                ) && 
                (
                    this.CountriesOfHeadOffice == input.CountriesOfHeadOffice ||
                    this.CountriesOfHeadOffice != null &&
                    input.CountriesOfHeadOffice != null &&
                    this.CountriesOfHeadOffice.SequenceEqual(input.CountriesOfHeadOffice)
                ) && 
                (
                    this.CurrentCountryOfHeadOffice == input.CurrentCountryOfHeadOffice ||
                    (this.CurrentCountryOfHeadOffice != null &&
                    this.CurrentCountryOfHeadOffice.Equals(input.CurrentCountryOfHeadOffice))
                ) && 
                (
                    this.DateOfMemorandumOfAssociation == input.DateOfMemorandumOfAssociation ||
                    (this.DateOfMemorandumOfAssociation != null &&
                    this.DateOfMemorandumOfAssociation.Equals(input.DateOfMemorandumOfAssociation))
                ) && 
                (
                    this.DistributionsOfProfit == input.DistributionsOfProfit ||
                    this.DistributionsOfProfit != null &&
                    input.DistributionsOfProfit != null &&
                    this.DistributionsOfProfit.SequenceEqual(input.DistributionsOfProfit)
                ) && 
                (
                    this.CurrentDistributionOfProfit == input.CurrentDistributionOfProfit ||
                    (this.CurrentDistributionOfProfit != null &&
                    this.CurrentDistributionOfProfit.Equals(input.CurrentDistributionOfProfit))
                ) && 
                (
                    this.EnterprisePurposes == input.EnterprisePurposes ||
                    this.EnterprisePurposes != null &&
                    input.EnterprisePurposes != null &&
                    this.EnterprisePurposes.SequenceEqual(input.EnterprisePurposes)
                ) && 
                (
                    this.CurrentEnterprisePurpose == input.CurrentEnterprisePurpose ||
                    (this.CurrentEnterprisePurpose != null &&
                    this.CurrentEnterprisePurpose.Equals(input.CurrentEnterprisePurpose))
                ) && 
                (
                    this.FederalStatesMadOfLegalPerson == input.FederalStatesMadOfLegalPerson ||
                    this.FederalStatesMadOfLegalPerson != null &&
                    input.FederalStatesMadOfLegalPerson != null &&
                    this.FederalStatesMadOfLegalPerson.SequenceEqual(input.FederalStatesMadOfLegalPerson)
                ) && 
                (
                    this.CurrentFederalStateMadOfLegalPerson == input.CurrentFederalStateMadOfLegalPerson ||
                    (this.CurrentFederalStateMadOfLegalPerson != null &&
                    this.CurrentFederalStateMadOfLegalPerson.Equals(input.CurrentFederalStateMadOfLegalPerson))
                ) && 
                (
                    this.FederalStatesOfLegalPerson == input.FederalStatesOfLegalPerson ||
                    this.FederalStatesOfLegalPerson != null &&
                    input.FederalStatesOfLegalPerson != null &&
                    this.FederalStatesOfLegalPerson.SequenceEqual(input.FederalStatesOfLegalPerson)
                ) && 
                (
                    this.CurrentFederalStateOfLegalPerson == input.CurrentFederalStateOfLegalPerson ||
                    (this.CurrentFederalStateOfLegalPerson != null &&
                    this.CurrentFederalStateOfLegalPerson.Equals(input.CurrentFederalStateOfLegalPerson))
                ) && 
                (
                    this.FiscalYears == input.FiscalYears ||
                    this.FiscalYears != null &&
                    input.FiscalYears != null &&
                    this.FiscalYears.SequenceEqual(input.FiscalYears)
                ) && 
                (
                    this.CurrentFiscalYear == input.CurrentFiscalYear ||
                    (this.CurrentFiscalYear != null &&
                    this.CurrentFiscalYear.Equals(input.CurrentFiscalYear))
                ) && 
                (
                    this.KindOfRegisterCourts == input.KindOfRegisterCourts ||
                    this.KindOfRegisterCourts != null &&
                    input.KindOfRegisterCourts != null &&
                    this.KindOfRegisterCourts.SequenceEqual(input.KindOfRegisterCourts)
                ) && 
                (
                    this.CurrentKindOfRegisterCourt == input.CurrentKindOfRegisterCourt ||
                    (this.CurrentKindOfRegisterCourt != null &&
                    this.CurrentKindOfRegisterCourt.Equals(input.CurrentKindOfRegisterCourt))
                ) && 
                (
                    this.LocationsOfHeadOffice == input.LocationsOfHeadOffice ||
                    this.LocationsOfHeadOffice != null &&
                    input.LocationsOfHeadOffice != null &&
                    this.LocationsOfHeadOffice.SequenceEqual(input.LocationsOfHeadOffice)
                ) && 
                (
                    this.CurrentLocationOfHeadOffice == input.CurrentLocationOfHeadOffice ||
                    (this.CurrentLocationOfHeadOffice != null &&
                    this.CurrentLocationOfHeadOffice.Equals(input.CurrentLocationOfHeadOffice))
                ) && 
                (
                    this.NamesOfRegisterCourt == input.NamesOfRegisterCourt ||
                    this.NamesOfRegisterCourt != null &&
                    input.NamesOfRegisterCourt != null &&
                    this.NamesOfRegisterCourt.SequenceEqual(input.NamesOfRegisterCourt)
                ) && 
                (
                    this.CurrentNameOfRegisterCourt == input.CurrentNameOfRegisterCourt ||
                    (this.CurrentNameOfRegisterCourt != null &&
                    this.CurrentNameOfRegisterCourt.Equals(input.CurrentNameOfRegisterCourt))
                ) && 
                (
                    this.RegisteredCompanyNames == input.RegisteredCompanyNames ||
                    this.RegisteredCompanyNames != null &&
                    input.RegisteredCompanyNames != null &&
                    this.RegisteredCompanyNames.SequenceEqual(input.RegisteredCompanyNames)
                ) && 
                (
                    this.CurrentRegisteredCompanyName == input.CurrentRegisteredCompanyName ||
                    (this.CurrentRegisteredCompanyName != null &&
                    this.CurrentRegisteredCompanyName.Equals(input.CurrentRegisteredCompanyName))
                ) && 
                (
                    this.RegistrationDate == input.RegistrationDate ||
                    (this.RegistrationDate != null &&
                    this.RegistrationDate.Equals(input.RegistrationDate))
                ) && 
                (
                    this.RegistrationNumbers == input.RegistrationNumbers ||
                    this.RegistrationNumbers != null &&
                    input.RegistrationNumbers != null &&
                    this.RegistrationNumbers.SequenceEqual(input.RegistrationNumbers)
                ) && 
                (
                    this.CurrentRegistrationNumber == input.CurrentRegistrationNumber ||
                    (this.CurrentRegistrationNumber != null &&
                    this.CurrentRegistrationNumber.Equals(input.CurrentRegistrationNumber))
                ) && 
                (
                    this.ThreeLinedCompanyNamesFirstLine == input.ThreeLinedCompanyNamesFirstLine ||
                    this.ThreeLinedCompanyNamesFirstLine != null &&
                    input.ThreeLinedCompanyNamesFirstLine != null &&
                    this.ThreeLinedCompanyNamesFirstLine.SequenceEqual(input.ThreeLinedCompanyNamesFirstLine)
                ) && 
                (
                    this.CurrentThreeLinedCompanyNameFirstLine == input.CurrentThreeLinedCompanyNameFirstLine ||
                    (this.CurrentThreeLinedCompanyNameFirstLine != null &&
                    this.CurrentThreeLinedCompanyNameFirstLine.Equals(input.CurrentThreeLinedCompanyNameFirstLine))
                ) && 
                (
                    this.ThreeLinedCompanyNamesSecondLine == input.ThreeLinedCompanyNamesSecondLine ||
                    this.ThreeLinedCompanyNamesSecondLine != null &&
                    input.ThreeLinedCompanyNamesSecondLine != null &&
                    this.ThreeLinedCompanyNamesSecondLine.SequenceEqual(input.ThreeLinedCompanyNamesSecondLine)
                ) && 
                (
                    this.CurrentThreeLinedCompanyNameSecondLine == input.CurrentThreeLinedCompanyNameSecondLine ||
                    (this.CurrentThreeLinedCompanyNameSecondLine != null &&
                    this.CurrentThreeLinedCompanyNameSecondLine.Equals(input.CurrentThreeLinedCompanyNameSecondLine))
                ) && 
                (
                    this.ThreeLinedCompanyNamesThirdLine == input.ThreeLinedCompanyNamesThirdLine ||
                    this.ThreeLinedCompanyNamesThirdLine != null &&
                    input.ThreeLinedCompanyNamesThirdLine != null &&
                    this.ThreeLinedCompanyNamesThirdLine.SequenceEqual(input.ThreeLinedCompanyNamesThirdLine)
                ) && 
                (
                    this.CurrentThreeLinedCompanyNameThirdLine == input.CurrentThreeLinedCompanyNameThirdLine ||
                    (this.CurrentThreeLinedCompanyNameThirdLine != null &&
                    this.CurrentThreeLinedCompanyNameThirdLine.Equals(input.CurrentThreeLinedCompanyNameThirdLine))
                ) && 
                (
                    this.TwoLinedCompanyNamesFirstLine == input.TwoLinedCompanyNamesFirstLine ||
                    this.TwoLinedCompanyNamesFirstLine != null &&
                    input.TwoLinedCompanyNamesFirstLine != null &&
                    this.TwoLinedCompanyNamesFirstLine.SequenceEqual(input.TwoLinedCompanyNamesFirstLine)
                ) && 
                (
                    this.CurrentTwoLinedCompanyNameFirstLine == input.CurrentTwoLinedCompanyNameFirstLine ||
                    (this.CurrentTwoLinedCompanyNameFirstLine != null &&
                    this.CurrentTwoLinedCompanyNameFirstLine.Equals(input.CurrentTwoLinedCompanyNameFirstLine))
                ) && 
                (
                    this.TwoLinedCompanyNamesSecondLine == input.TwoLinedCompanyNamesSecondLine ||
                    this.TwoLinedCompanyNamesSecondLine != null &&
                    input.TwoLinedCompanyNamesSecondLine != null &&
                    this.TwoLinedCompanyNamesSecondLine.SequenceEqual(input.TwoLinedCompanyNamesSecondLine)
                ) && 
                (
                    this.CurrentTwoLinedCompanyNameSecondLine == input.CurrentTwoLinedCompanyNameSecondLine ||
                    (this.CurrentTwoLinedCompanyNameSecondLine != null &&
                    this.CurrentTwoLinedCompanyNameSecondLine.Equals(input.CurrentTwoLinedCompanyNameSecondLine))
                ) && 
                (
                    this.WindingUpDate == input.WindingUpDate ||
                    (this.WindingUpDate != null &&
                    this.WindingUpDate.Equals(input.WindingUpDate))
                ) && 
                (
                    this.WindingUpProceedings == input.WindingUpProceedings ||
                    (this.WindingUpProceedings != null &&
                    this.WindingUpProceedings.Equals(input.WindingUpProceedings))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Folds each non-null member into a running total, in the same member order that
            // Equals checks. A member that Equals treats as equal makes an equal contribution,
            // which keeps equal instances on equal hash codes, as long as each list item type
            // hashes consistently with its own Equals.
            unchecked // Overflow is fine, just wrap
            {
                // The seed is 41, and the total is multiplied by 59 before each addition. Worked
                // example: an instance with only ComplimentaryClose set, to a string hashing to h,
                // gives 41 * 59 + h = 2419 + h. With every member null, the result stays at 41.
                int hashCode = 41;
                // A null member is skipped entirely and is not even multiplied in. An instance
                // with only Note set to "x" and another with only Salutation set to "x" therefore
                // both hash to 2419 plus the hash of "x". They still differ under Equals.
                if (this.ComplimentaryClose != null)
                    hashCode = hashCode * 59 + this.ComplimentaryClose.GetHashCode();
                if (this.CorrespondenceTitle != null)
                    hashCode = hashCode * 59 + this.CorrespondenceTitle.GetHashCode();
                // The nullable enum contributes the hash of its underlying number, so DE and AT
                // add different amounts.
                if (this.NationalRight != null)
                    hashCode = hashCode * 59 + this.NationalRight.GetHashCode();
                // String hashes can differ between processes on runtimes that randomize them. The
                // result is therefore meaningful only within one run and should not be stored or
                // compared across runs.
                if (this.Note != null)
                    hashCode = hashCode * 59 + this.Note.GetHashCode();
                if (this.Salutation != null)
                    hashCode = hashCode * 59 + this.Salutation.GetHashCode();
                if (this.AllFirstNames != null)
                    hashCode = hashCode * 59 + this.AllFirstNames.GetHashCode();
                if (this.BirthName != null)
                    hashCode = hashCode * 59 + this.BirthName.GetHashCode();
                // For list members this adds a hash of their items in order, as Equals compares
                // them.
                if (this.Considerations != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.Considerations);
                if (this.CurrentConsideration != null)
                    hashCode = hashCode * 59 + this.CurrentConsideration.GetHashCode();
                if (this.CountryOfBirth != null)
                    hashCode = hashCode * 59 + this.CountryOfBirth.GetHashCode();
                // A nullable DateTime that holds a value contributes DateTime.GetHashCode, which
                // agrees with the DateTime equality that Equals relies on.
                if (this.DateOfDeath != null)
                    hashCode = hashCode * 59 + this.DateOfDeath.GetHashCode();
                if (this.DateOfExpiry != null)
                    hashCode = hashCode * 59 + this.DateOfExpiry.GetHashCode();
                if (this.DateOfIssue != null)
                    hashCode = hashCode * 59 + this.DateOfIssue.GetHashCode();
                if (this.Degree != null)
                    hashCode = hashCode * 59 + this.Degree.GetHashCode();
                // Worked example for a list: two items hashing to a and b give GetItemsHashCode =
                // (41 * 59 + a) * 59 + b = 142721 + 59a + b. That value is then folded in as
                // hashCode * 59 plus the list hash.
                if (this.Denominations != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.Denominations);
                if (this.CurrentDenomination != null)
                    hashCode = hashCode * 59 + this.CurrentDenomination.GetHashCode();
                // A null list adds nothing, while an empty list multiplies the total by 59 and
                // adds 41. Null and empty lists, which Equals tells apart, therefore usually hash
                // differently as well.
                if (this.FederalStatesOfNaturalPerson != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.FederalStatesOfNaturalPerson);
                if (this.CurrentFederalStateOfNaturalPerson != null)
                    hashCode = hashCode * 59 + this.CurrentFederalStateOfNaturalPerson.GetHashCode();
                if (this.IdentificationNumber != null)
                    hashCode = hashCode * 59 + this.IdentificationNumber.GetHashCode();
                if (this.IssuingAuthority != null)
                    hashCode = hashCode * 59 + this.IssuingAuthority.GetHashCode();
                if (this.JobTitles != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.JobTitles);
                if (this.CurrentJobTitle != null)
                    hashCode = hashCode * 59 + this.CurrentJobTitle.GetHashCode();
                if (this.MaritalStatuses != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.MaritalStatuses);
                if (this.CurrentMaritalStatus != null)
                    hashCode = hashCode * 59 + this.CurrentMaritalStatus.GetHashCode();
                if (this.NamePrefix != null)
                    hashCode = hashCode * 59 + this.NamePrefix.GetHashCode();
                if (this.Nationality != null)
                    hashCode = hashCode * 59 + this.Nationality.GetHashCode();
                if (this.PaperOfIdentity != null)
                    hashCode = hashCode * 59 + this.PaperOfIdentity.GetHashCode();
                if (this.PensionInsuranceInstitute != null)
                    hashCode = hashCode * 59 + this.PensionInsuranceInstitute.GetHashCode();
                if (this.PlaceOfBirth != null)
                    hashCode = hashCode * 59 + this.PlaceOfBirth.GetHashCode();
                if (this.RegisterOfBirthsNumber != null)
                    hashCode = hashCode * 59 + this.RegisterOfBirthsNumber.GetHashCode();
                if (this.RegisterOfficeOfBirth != null)
                    hashCode = hashCode * 59 + this.RegisterOfficeOfBirth.GetHashCode();
                if (this.SocialSecurityNumber != null)
                    hashCode = hashCode * 59 + this.SocialSecurityNumber.GetHashCode();
                if (this.TitleOfNobility != null)
                    hashCode = hashCode * 59 + this.TitleOfNobility.GetHashCode();
                // The private-set classification members are hashed like the rest, so any value
                // they hold counts toward the result even though the constructor never sets them.
                if (this.CodesOfClassificationOfEconomicActivities2008 != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.CodesOfClassificationOfEconomicActivities2008);
                if (this.CurrentCodeOfClassificationOfEconomicActivities2008 != null)
                    hashCode = hashCode * 59 + this.CurrentCodeOfClassificationOfEconomicActivities2008.GetHashCode();
                if (this.DescriptionsOfClassificationOfEconomicActivities2008 != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.DescriptionsOfClassificationOfEconomicActivities2008);
                if (this.CurrentDescriptionOfClassificationOfEconomicActivities2008 != null)
                    hashCode = hashCode * 59 + this.CurrentDescriptionOfClassificationOfEconomicActivities2008.GetHashCode();
                if (this.MadCodesOfClassificationOfEconomicActivities2008 != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.MadCodesOfClassificationOfEconomicActivities2008);
                if (this.CurrentMadCodeOfClassificationOfEconomicActivities2008 != null)
                    hashCode = hashCode * 59 + this.CurrentMadCodeOfClassificationOfEconomicActivities2008.GetHashCode();
                if (this.CodesOfClassificationOfEconomicActivities2003 != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.CodesOfClassificationOfEconomicActivities2003);
                if (this.CurrentCodeOfClassificationOfEconomicActivities2003 != null)
                    hashCode = hashCode * 59 + this.CurrentCodeOfClassificationOfEconomicActivities2003.GetHashCode();
                if (this.DescriptionsOfClassificationOfEconomicActivities2003 != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.DescriptionsOfClassificationOfEconomicActivities2003);
                if (this.CurrentDescriptionOfClassificationOfEconomicActivities2003 != null)
                    hashCode = hashCode * 59 + this.CurrentDescriptionOfClassificationOfEconomicActivities2003.GetHashCode();
                if (this.MadCodesOfClassificationOfEconomicActivities2003 != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.MadCodesOfClassificationOfEconomicActivities2003);
                if (this.CurrentMadCodeOfClassificationOfEconomicActivities2003 != null)
                    hashCode = hashCode * 59 + this.CurrentMadCodeOfClassificationOfEconomicActivities2003.GetHashCode();
                if (this.CountriesOfHeadOffice != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.CountriesOfHeadOffice);
                if (this.CurrentCountryOfHeadOffice != null)
                    hashCode = hashCode * 59 + this.CurrentCountryOfHeadOffice.GetHashCode();
                if (this.DateOfMemorandumOfAssociation != null)
                    hashCode = hashCode * 59 + this.DateOfMemorandumOfAssociation.GetHashCode();
                if (this.DistributionsOfProfit != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.DistributionsOfProfit);
                if (this.CurrentDistributionOfProfit != null)
                    hashCode = hashCode * 59 + this.CurrentDistributionOfProfit.GetHashCode();
                if (this.EnterprisePurposes != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.EnterprisePurposes);
                if (this.CurrentEnterprisePurpose != null)
                    hashCode = hashCode * 59 + this.CurrentEnterprisePurpose.GetHashCode();
                if (this.FederalStatesMadOfLegalPerson != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.FederalStatesMadOfLegalPerson);
                // This member is an int?, and a set value contributes the number itself as its
                // hash.
                if (this.CurrentFederalStateMadOfLegalPerson != null)
                    hashCode = hashCode * 59 + this.CurrentFederalStateMadOfLegalPerson.GetHashCode();
                if (this.FederalStatesOfLegalPerson != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.FederalStatesOfLegalPerson);
                if (this.CurrentFederalStateOfLegalPerson != null)
                    hashCode = hashCode * 59 + this.CurrentFederalStateOfLegalPerson.GetHashCode();
                if (this.FiscalYears != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.FiscalYears);
                if (this.CurrentFiscalYear != null)
                    hashCode = hashCode * 59 + this.CurrentFiscalYear.GetHashCode();
                if (this.KindOfRegisterCourts != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.KindOfRegisterCourts);
                if (this.CurrentKindOfRegisterCourt != null)
                    hashCode = hashCode * 59 + this.CurrentKindOfRegisterCourt.GetHashCode();
                if (this.LocationsOfHeadOffice != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.LocationsOfHeadOffice);
                if (this.CurrentLocationOfHeadOffice != null)
                    hashCode = hashCode * 59 + this.CurrentLocationOfHeadOffice.GetHashCode();
                if (this.NamesOfRegisterCourt != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.NamesOfRegisterCourt);
                if (this.CurrentNameOfRegisterCourt != null)
                    hashCode = hashCode * 59 + this.CurrentNameOfRegisterCourt.GetHashCode();
                // RegisteredCompanyNames and its Current partner are hashed in the same slot order
                // used by Equals and ToString, between the register-court members and
                // RegistrationDate.
                if (this.RegisteredCompanyNames != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.RegisteredCompanyNames);
                if (this.CurrentRegisteredCompanyName != null)
                    hashCode = hashCode * 59 + this.CurrentRegisteredCompanyName.GetHashCode();
                if (this.RegistrationDate != null)
                    hashCode = hashCode * 59 + this.RegistrationDate.GetHashCode();
                if (this.RegistrationNumbers != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.RegistrationNumbers);
                if (this.CurrentRegistrationNumber != null)
                    hashCode = hashCode * 59 + this.CurrentRegistrationNumber.GetHashCode();
                if (this.ThreeLinedCompanyNamesFirstLine != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.ThreeLinedCompanyNamesFirstLine);
                if (this.CurrentThreeLinedCompanyNameFirstLine != null)
                    hashCode = hashCode * 59 + this.CurrentThreeLinedCompanyNameFirstLine.GetHashCode();
                if (this.ThreeLinedCompanyNamesSecondLine != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.ThreeLinedCompanyNamesSecondLine);
                if (this.CurrentThreeLinedCompanyNameSecondLine != null)
                    hashCode = hashCode * 59 + this.CurrentThreeLinedCompanyNameSecondLine.GetHashCode();
                if (this.ThreeLinedCompanyNamesThirdLine != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.ThreeLinedCompanyNamesThirdLine);
                if (this.CurrentThreeLinedCompanyNameThirdLine != null)
                    hashCode = hashCode * 59 + this.CurrentThreeLinedCompanyNameThirdLine.GetHashCode();
                if (this.TwoLinedCompanyNamesFirstLine != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.TwoLinedCompanyNamesFirstLine);
                if (this.CurrentTwoLinedCompanyNameFirstLine != null)
                    hashCode = hashCode * 59 + this.CurrentTwoLinedCompanyNameFirstLine.GetHashCode();
                if (this.TwoLinedCompanyNamesSecondLine != null)
                    hashCode = hashCode * 59 + GetItemsHashCode(this.TwoLinedCompanyNamesSecondLine);
                if (this.CurrentTwoLinedCompanyNameSecondLine != null)
                    hashCode = hashCode * 59 + this.CurrentTwoLinedCompanyNameSecondLine.GetHashCode();
                // The hash is recomputed from scratch on every call, so it changes whenever a
                // member or the contents of a stored list change. An instance used as a dictionary
                // key or set element must not be modified while it is stored.
                if (this.WindingUpDate != null)
                    hashCode = hashCode * 59 + this.WindingUpDate.GetHashCode();
                if (this.WindingUpProceedings != null)
                    hashCode = hashCode * 59 + this.WindingUpProceedings.GetHashCode();
                // The returned value is the final state of the fold. With many members set,
                // wrapping can produce any int, including negative ones.
                return hashCode;
            }
        }

        /// <summary>
        /// Produces one hash for a list from its items, in order, using the same seed of 41 and
        /// multiplier of 59 as GetHashCode. Two distinct list objects that SequenceEqual accepts
        /// therefore hash alike. The list itself must not be null; every caller checks for null
        /// before calling.
        /// </summary>
        private static int GetItemsHashCode<T>(List<T> items)
        {
            // Arithmetic is unchecked here as well, because a long list pushes the product past
            // the int range.
            unchecked
            {
                // An empty list leaves the seed unchanged and returns 41.
                int hashCode = 41;
                // A null item adds 0 instead of throwing, so [null] gives 2419 and [] gives 41.
                // Order matters: [x, y] and [y, x] give 142721 + 59x + y and 142721 + 59y + x
                // respectively.
                foreach (var item in items)
                    hashCode = hashCode * 59 + (item?.GetHashCode() ?? 0);
                // Wrapped values are returned as they are, and the caller folds the result into
                // its own unchecked total.
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            // Yields one ValidationResult, naming the member, for each string member whose length
            // exceeds its bound. Null and empty strings always pass. Because the test is >, a
            // value exactly at the bound is accepted: a 50-character ComplimentaryClose passes and
            // 51 characters yield a result. Length counts UTF-16 code units, so a character
            // outside the Basic Multilingual Plane counts as two. As an iterator, nothing runs
            // until the results are enumerated, and each enumeration reads the current property
            // values.
            if (this.ComplimentaryClose != null && this.ComplimentaryClose.Length > 50)
            {
                // The checks are independent, so one instance can yield several results, one per
                // member that is too long, in the order written here.
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for ComplimentaryClose, length must be less than 50.", new [] { "ComplimentaryClose" });
            }

            // CorrespondenceTitle accepts up to 30 characters; 31 yields a result.
            if (this.CorrespondenceTitle != null && this.CorrespondenceTitle.Length > 30)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for CorrespondenceTitle, length must be less than 30.", new [] { "CorrespondenceTitle" });
            }

            // Note has the widest bound here: 65535 characters pass and 65536 yield a result.
            if(this.Note != null && this.Note.Length > 65535)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for Note, length must be less than 65535.", new [] { "Note" });
            }

            // Salutation accepts up to 100 characters.
            if (this.Salutation != null && this.Salutation.Length > 100)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for Salutation, length must be less than 100.", new [] { "Salutation" });
            }

            // AllFirstNames accepts up to 250 characters. That bound applies to the whole string,
            // however many names it holds.
            if (this.AllFirstNames != null && this.AllFirstNames.Length > 250)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for AllFirstNames, length must be less than 250.", new [] { "AllFirstNames" });
            }

            // BirthName and PlaceOfBirth share the 30-character bound, but each is checked and
            // reported separately.
            if (this.BirthName != null && this.BirthName.Length > 30)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for BirthName, length must be less than 30.", new [] { "BirthName" });
            }

            // Degree and IdentificationNumber each accept up to 25 characters.
            if (this.Degree != null && this.Degree.Length > 25)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for Degree, length must be less than 25.", new [] { "Degree" });
            }

            if (this.IdentificationNumber != null && this.IdentificationNumber.Length > 25)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for IdentificationNumber, length must be less than 25.", new [] { "IdentificationNumber" });
            }

            // IssuingAuthority accepts up to 50 characters, the same bound as ComplimentaryClose
            // and RegisterOfficeOfBirth.
            if (this.IssuingAuthority != null && this.IssuingAuthority.Length > 50)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for IssuingAuthority, length must be less than 50.", new [] { "IssuingAuthority" });
            }

            // PaperOfIdentity has the tightest bound: "AB" passes and "ABC" yields a result.
            if (this.PaperOfIdentity != null && this.PaperOfIdentity.Length > 2)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for PaperOfIdentity, length must be less than 2.", new [] { "PaperOfIdentity" });
            }

            // PensionInsuranceInstitute accepts up to 20 characters.
            if (this.PensionInsuranceInstitute != null && this.PensionInsuranceInstitute.Length > 20)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for PensionInsuranceInstitute, length must be less than 20.", new [] { "PensionInsuranceInstitute" });
            }

            if (this.PlaceOfBirth != null && this.PlaceOfBirth.Length > 30)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for PlaceOfBirth, length must be less than 30.", new [] { "PlaceOfBirth" });
            }

            // RegisterOfBirthsNumber accepts up to 13 characters.
            if (this.RegisterOfBirthsNumber != null && this.RegisterOfBirthsNumber.Length > 13)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for RegisterOfBirthsNumber, length must be less than 13.", new [] { "RegisterOfBirthsNumber" });
            }

            // RegisterOfficeOfBirth accepts up to 50 characters.
            if (this.RegisterOfficeOfBirth != null && this.RegisterOfficeOfBirth.Length > 50)
            {
                yield return new System.ComponentModel.DataAnnotations.ValidationResult("Invalid value for RegisterOfficeOfBirth, length must be less than 50.", new [] { "RegisterOfficeOfBirth" });
            }

            // Only these fourteen strings are checked. The lists, dates, enums, Current members
            // and the remaining strings, such as Nationality, NamePrefix and SocialSecurityNumber,
            // have no limit here. When nothing is too long, the sequence is empty. Because this is
            // an explicit interface implementation, callers reach it through an IValidatableObject
            // reference, for example through System.ComponentModel.DataAnnotations.Validator.
            yield break;
        }
    }

}
