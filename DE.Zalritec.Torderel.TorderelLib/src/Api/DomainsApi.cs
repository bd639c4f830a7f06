/*
 * Fetches domain information and turns each parsed JSON entry into a DomainInformation holding the
 * entry's name and its correspondence partner's domain. The connection factory supplies the
 * domains API client; the request is executed, the response is validated, and only then is its
 * content parsed dynamically.
 */
using DE.Zalritec.Torderel.CommonLib;
using log4net;
using Newtonsoft.Json;
using System.Collections.Generic;
using RestSharp;

namespace DE.Zalritec.Torderel.TorderelLib.Api
{
    public class DomainsApi
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DomainsApi));

        private readonly TorderelConnectionFactory connectionFactory;

        public DomainsApi(TorderelConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Get Domain information
        /// </summary>
        /// <returns>List containing the name and the correspondence partner domain of each domain</returns>
        public List<DomainInformation> GetDomainInformation()
        {
            // No resource path is given, so the request goes to the domains client's base URL.
            RestRequest apiRequest = new RestRequest()
                .AddHeader("Accept", "application/json; charset=utf-8");

            var response = connectionFactory.GetDomainsApiClient().Execute<object>(apiRequest);

            TorderelResponseValidator.Validate(response);

            List<DomainInformation> result = new List<DomainInformation>();
            
            dynamic jsonDomains = JsonConvert.DeserializeObject(response.Content);
            // An entry that lacks name or correspondence_partner.domain gets null in the matching
            // property, through the null-conditional lookups below, rather than failing.
            foreach (dynamic jsonDomain in jsonDomains)
            {
                result.Add(new DomainInformation()
                {
                    Name = jsonDomain.name?.Value,
                    DomainName = jsonDomain.correspondence_partner?.domain?.Value
                });
            }

            return result;
        }
    }

    public class DomainInformation
    {
        public string DomainName { set; get; }
        public string Name { get; set; }
    }
}
