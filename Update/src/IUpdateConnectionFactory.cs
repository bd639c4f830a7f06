/*
 * Supplies the RestSharp client that UpdateDownloader uses for both of its requests.
 */
using RestSharp;

namespace Update
{
    public interface IUpdateConnectionFactory
    {
        RestClient GetRestClient();
    }
}
