/*
 * Supplies the RestClient for each license update; DoUpdate disposes it afterwards.
 */
using RestSharp;

namespace License
{
    public interface ILicenseConnectionFactory
    {
        RestClient GetLicenseRestClient();
    }
}
