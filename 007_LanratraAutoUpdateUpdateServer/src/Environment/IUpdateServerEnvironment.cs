/*
 * Extends the base environment with directory setup and the server's certificate file, directories
 * and version.
 */
using Lanratra.AutoUpdate.Base.Environment;

namespace Lanratra.AutoUpdate.UpdateServer.Environment
{
    public interface IUpdateServerEnvironment : IEnvironment
    {
        void InitDirectories();
        string CertificateFile { get; }
        string ConfigurationDirectory { get; }
        string InstallationDirectory { get; }
        string UpdateServerVersion { get; }
    }
}
