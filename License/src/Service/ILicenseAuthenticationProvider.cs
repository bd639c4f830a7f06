/*
 * Refreshes credentials before each license request; LicenseService only logs a false result.
 */
namespace License.Service
{
    public interface ILicenseAuthenticationProvider
    {
        bool TryReAuthenticate();
    }
}
