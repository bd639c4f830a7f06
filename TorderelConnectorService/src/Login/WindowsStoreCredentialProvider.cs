/*
 * Keeps the connector's credential in the Windows Credential Manager as a generic entry under one
 * fixed target name, through AdysTech.CredentialManager. All four members address that same entry.
 */
using System.Net;
using AdysTech.CredentialManager;

namespace TorderelConnectorService.Login;

public class WindowsStoreCredentialProvider : ICredentialProvider
{
    public NetworkCredential GetCredentials()
    {
        return CredentialManager.GetCredentials("FP Sign Torderel Connector", CredentialType.Generic);
    }

    public void RemoveCredentials()
    {
        CredentialManager.RemoveCredentials("FP Sign Torderel Connector", CredentialType.Generic);
    }

    public void SaveCredentials(NetworkCredential credentials)
    {
        CredentialManager.SaveCredentials("FP Sign Torderel Connector", credentials, CredentialType.Generic, false, AdysTech.CredentialManager.Persistence.LocalComputer);
    }

    public bool HasSavedCredentials
    {
        get
        {
            var networkCredential = GetCredentials();
            // Counts as saved only when both user name and password are non-blank; the
            // null-conditional also covers GetCredentials returning no credential.
            return !string.IsNullOrWhiteSpace(networkCredential?.UserName) && !string.IsNullOrWhiteSpace(networkCredential?.Password);
        }
    }
}
