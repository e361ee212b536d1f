/*
 * Resolves the server's working paths and version once, at construction, and exposes them as
 * properties. The constructor reads the configuration and installation directories from
 * EnvironmentUtils and derives the version from the executing assembly's file version. It places
 * the update and patch directories under the installation directory. It requires the certificate
 * file beside the application's base directory and throws if that file is absent. The constructor
 * creates no directories; InitDirectories must be called afterwards to create any that are
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Reflection;
using SolneDor.Base;
using Lanratra.AutoUpdate.Base.Environment;

namespace Lanratra.AutoUpdate.UpdateServer.Environment
{
    public class UpdateServerEnvironment : IUpdateServerEnvironment
    {
        private readonly IFileSystem _fileSystem;
        public const string CERTIFICATE_FILE = "certificate.p12";
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(UpdateServerEnvironment));

        /// <summary>
        /// Receives the formatted version, which gets an underscore suffix when the fourth part is
        /// nonzero; GetCurrentUpdateServerVersion adds one entry and reads back the entry at index
        /// 0.
        /// </summary>
        private readonly List<string> _versionWithUnderscore = new List<string>();

        public UpdateServerEnvironment(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));

            ConfigurationDirectory = EnvironmentUtils.GetConfigurationDirectory();
            InstallationDirectory = EnvironmentUtils.GetInstallationDirectory();

            // A version that cannot be read makes this throw, so construction stops before any
            // path is set.
            UpdateServerVersion = GetCurrentUpdateServerVersion();
            
            // Both directories sit under InstallationDirectory/Tools/Update/UpdateService, as
            // Updates and Patches; here they are only combined into paths, not created.
            UpdateDirectory = fileSystem.Path.Combine(InstallationDirectory, "Tools", "Update", "UpdateService", "Updates");
            PatchDirectory = fileSystem.Path.Combine(InstallationDirectory, "Tools", "Update", "UpdateService", "Patches");

            var certificateFileInfo = new FileInfo(Path.Combine(AppContext.BaseDirectory, CERTIFICATE_FILE));
            if (certificateFileInfo.DirectoryName == null)
            {
                throw new Exception("AppContext.BaseDirectory is null!");
            }

            // Hardcoded path to certificate.p12
            CertificateFile = fileSystem.Path.Combine(certificateFileInfo.DirectoryName, CERTIFICATE_FILE);
            // A missing certificate aborts construction with an exception, so no environment
            // object exists without it.
            if (!fileSystem.File.Exists(CertificateFile))
            {
                throw new Exception("Certificate file " + CertificateFile + " doesn't exists!");
            }

            _log.Info(nameof(UpdateServerEnvironment), "Configuration directory: " + ConfigurationDirectory);
            _log.Info(nameof(UpdateServerEnvironment), "Installation directory: " + InstallationDirectory);
            _log.Info(nameof(UpdateServerEnvironment), "Certificate file: " + CertificateFile);
                        
            _log.Info(nameof(UpdateServerEnvironment), "Update download directory is: " + UpdateDirectory);
            _log.Info(nameof(UpdateServerEnvironment), "Patch directory is: " + PatchDirectory);
        }

        /// <summary>
        /// Creates each directory only when it is absent, so repeated calls do nothing further;
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        public void InitDirectories()
        {
            if (!_fileSystem.Directory.Exists(UpdateDirectory))
            {
                _fileSystem.Directory.CreateDirectory(UpdateDirectory);
                _log.Info(nameof(UpdateServerEnvironment), "Created update download directory: " + UpdateDirectory);
            }

            if(!_fileSystem.Directory.Exists(PatchDirectory))
            {
                _fileSystem.Directory.CreateDirectory(PatchDirectory);
                _log.Info(nameof(UpdateServerEnvironment), "Created patches directory: " + PatchDirectory);
            }
        }

        public string CertificateFile { get; }

        private string GetCurrentUpdateServerVersion()
            {

                try
                {
                    var myVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    var versionArray = myVersionInfo.FileVersion.Split('.');
                    var versionToInt = new int[versionArray.Length];
                    for (var count = 0; count < versionArray.Length; count++)
                    {
                        versionToInt[count] = int.Parse(versionArray[count]);
                    }

                    if (versionToInt.Length < 3)
                    {
                        _versionWithUnderscore.Add("6.5.0");
                    }
                    else if (versionToInt.Length == 3 || versionToInt[3] == 0)
                    {
                        _versionWithUnderscore.Add($"{versionToInt[0]}.{versionToInt[1]}.{versionToInt[2]}");
                    }
                    else
                    {
                        // The :00 format pads the fourth part to two digits, so 3 becomes 03.
                        _versionWithUnderscore.Add($"{versionToInt[0]}.{versionToInt[1]}.{versionToInt[2]}_{versionToInt[3]:00}");
                    }
                    _log.Debug(nameof(GetCurrentUpdateServerVersion), "* Software UpdateServerVersion " + _versionWithUnderscore[0]);
                }
                catch (Exception e)
                {
                    _log.Error(nameof(GetCurrentUpdateServerVersion), " Exception occurred: " + e.Message);
                    // The exception is logged and rethrown unchanged, so the constructor fails
                    // with it.
                    throw;
                }

                return _versionWithUnderscore[0].Split('_')[0];
                }

        public string PatchDirectory { get; set; }

        public string UpdateDirectory { get; set; }

        public string ConfigurationDirectory { get; }

        public string InstallationDirectory { get; }

        public string UpdateServerVersion { get; }
    }
}
