/*
 * Declares twenty-two classes without members; when Newtonsoft reads a JSON object into any of
 * them, the result is an empty instance and all of the object's fields are dropped.
 */
namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    // Item types of the lists in Detail (which nothing reads); their members are not used anywhere.
    public class Consideration { }
    public class Denomination { }
    public class FederalState { }
    /// <summary>
    /// FederalStateMAD is its own type, so a list of it cannot take FederalState items, though both
    /// classes are empty.
    /// </summary>
    public class FederalStateMAD { }
    public class JobTitle { }
    public class MaritalStatus { }
    public class CodeOfClassificationOfEconomicActivities2003 { }
    public class CodeOfClassificationOfEconomicActivities2008 { }
    public class DescriptionOfClassificationOfEconomicActivities2003 { }
    public class DescriptionOfClassificationOfEconomicActivities2008 { }
    /// <summary>
    /// The MAD classification classes likewise stand apart from the plain ones.
    /// </summary>
    public class MADCodeOfClassificationOfEconomicActivities2003 { }
    public class MADCodeOfClassificationOfEconomicActivities2008 { }
    public class CountryOfHeadOffice { }
    public class DistributionOfProfit { }
    public class EnterprisePurpose { }
    public class FiscalYear { }
    public class KindOfRegisterCourt { }
    public class LocationOfHeadOffice { }
    public class NameOfRegisterCourt { }
    public class RegisteredCompanyName { }
    public class RegistrationNumber { }
    public class CompanyName { }
}
