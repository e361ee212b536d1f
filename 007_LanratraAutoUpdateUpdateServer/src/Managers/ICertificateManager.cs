/*
 * Exposes the server certificate and sets it for a port, returning an Error.
 */
using System.Security.Cryptography.X509Certificates;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.Managers
{
    public interface ICertificateManager
    {
        X509Certificate2 Certificate { get; }
        Error SetCertificate(int port);
    }
}
