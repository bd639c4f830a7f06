/*
 * Abstracts where network credentials come from and whether stored ones exist.
 */
using System.Net;

namespace DE.Zalritec.Torderel.TorderelLib
{
    public interface ITorderelCredentialProvider
    {
        NetworkCredential GetCredentials();
        bool HasSavedCredentials { get; }
    }
}
