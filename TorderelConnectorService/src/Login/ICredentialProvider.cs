/*
 * Contract for reading, storing, deleting and checking one network credential.
 */
using System.Net;

namespace TorderelConnectorService.Login;

public interface ICredentialProvider
{
    NetworkCredential GetCredentials();

    void RemoveCredentials();

    void SaveCredentials(NetworkCredential credentials);
    
    bool HasSavedCredentials { get; }
}
