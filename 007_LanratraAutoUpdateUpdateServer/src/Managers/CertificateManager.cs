/*
 * Loads the server certificate from a file, registers it in three local machine certificate
 * stores, and binds it to an HTTP.sys port through netsh. The constructor does the loading and the
 * store registration. SetCertificate later uses the loaded certificate's hash to replace whatever
 * binding the port had. If loading fails, Certificate stays null, and SetCertificate then only
 * removes the old binding and reports success.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Lanratra.AutoUpdate.UpdateServer.Environment;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.Managers
{
    public class CertificateManager : ICertificateManager
    {
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(CertificateManager));

        private const string DEFAULT_PASSWORD = "<certificate-password>";

        public CertificateManager(IUpdateServerEnvironment updateServerEnvironment)
        {
            try
            {
                // MachineKeySet with PersistKeySet keeps the private key in the machine key
                // container, where it stays after this object is gone.
                Certificate = new X509Certificate2(updateServerEnvironment.CertificateFile, DEFAULT_PASSWORD, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                _log.Error("CertificateManager", "Loading the certificate failed. " + e.Message);
                // A load failure is logged rather than thrown. The object is still built, with
                // Certificate left null and no store touched.
                return;
            }

            if (Certificate == null) return;

            try
            {
                // The same certificate goes into the TrustedPublisher, AuthRoot and My stores of
                // LocalMachine, which needs write access to all three. Any failure from here on is
                // logged with its stack trace and rethrown, so construction fails.
                var trustedPublisherStore = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);
                var authRootStore = new X509Store(StoreName.AuthRoot, StoreLocation.LocalMachine);
                var personalStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);

                _log.Info("CertificateManager", "Open certificate store in R/W mode to add certificate...");
                trustedPublisherStore.Open(OpenFlags.ReadWrite);
                authRootStore.Open(OpenFlags.ReadWrite);
                personalStore.Open(OpenFlags.ReadWrite);

                _log.Info("CertificateManager", "Trying to add certificate to the store...");
                trustedPublisherStore.Add(Certificate);
                authRootStore.Add(Certificate);
                personalStore.Add(Certificate);

                trustedPublisherStore.Close();
                authRootStore.Close();
                personalStore.Close();

                _log.Info("CertificateManager", "Certificate added, closing store now.");
            }
            catch (Exception ex)
            {
                _log.Error("CertificateManager", " Adding the certificate to the store failed." + ex.Message + ex.StackTrace);
                throw;
            }
        }

        public X509Certificate2 Certificate { get; }

        /// <summary>
        /// Gives the certificate hash as a hex string, or an empty string when loading failed.
        /// SetCertificate uses the empty value to skip the add.
        /// </summary>
        private string GetCertificateHash()
        {
            if (Certificate != null)
            {
                return Certificate.GetCertHashString();
            }
            else
                return string.Empty;
        } 

        public SolneDor.Base.Error SetCertificate(int port)
        {

            var delete = Process.Start("netsh", $"http delete sslcert ipport=0.0.0.0:{port}");
            if (delete != null)
            {
                delete.WaitForExit();
                if( delete.ExitCode != 0 ) 
                    // Most likely the certificate can't be deleted because it was not found. And even if it was a different error, we still want to 
                    //  try to install the new certificate.
                    _log.Error( "SetCertificate", $"Can't delete certificate for given port."  );
            }

            // Without a certificate, no new binding is added and the method still returns
            // Error.OK.
            if (!string.IsNullOrWhiteSpace(GetCertificateHash()))
            {
                // The hash is lowercased, and a fresh GUID in braces serves as the appid on every
                // call.
                var install = Process.Start("netsh", $"http add sslcert ipport=0.0.0.0:{port} certhash={GetCertificateHash().ToLower()} appid={{{Guid.NewGuid()}}}");
                // When Process.Start returns null, no exit code is checked and the result stays
                // Error.OK. Only a non-zero exit from the add yields Error.Unknown.
                if (install != null)
                {
                    install.WaitForExit();
                    if (install.ExitCode != 0)
                    {
                        _log.Error( "SetCertificate", $"Can't add certificate for given port.");
                        return Error.Unknown;
                    }
                }
            }

            return Error.OK;
        }
    }

}
