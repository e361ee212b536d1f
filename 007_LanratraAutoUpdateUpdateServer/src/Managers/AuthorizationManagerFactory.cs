/*
 * Builds the authorization service around a secret string that persists across runs. The first
 * call generates the secret and stores it in a file, and later calls read it back, so every
 * service gets the same value once the file exists.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using Lanratra.AutoUpdate.Base.ServiceContracts;
using Lanratra.AutoUpdate.UpdateServer.Services;

namespace Lanratra.AutoUpdate.UpdateServer.Managers
{
    public class AuthorizationManagerFactory
    {
        private readonly IFileSystem _fileSystem;

        public AuthorizationManagerFactory(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public IAuthorizationManagerContract CreateAuthorizationManagerService()
        {
            var chiffre = GetChiffre();
            return new AuthorizationManagerService(chiffre);
        }

        /// <summary>
        /// The file's whole text is returned unchanged, so an edited or emptied file is passed on
        /// as it is. A new 50-character value with at least 5 non-alphanumeric characters is
        /// generated only when no file with this relative name exists in the injected file system.
        /// </summary>
        private string GetChiffre()
        {
            const string fileName = "token.pass";

            if (_fileSystem.File.Exists(fileName))
            {
                return _fileSystem.File.ReadAllText(fileName);
            }

            var chiffre = System.Web.Security.Membership.GeneratePassword(50, 5);
            _fileSystem.File.WriteAllText(fileName, chiffre);

            return chiffre;
        }
    }
}
