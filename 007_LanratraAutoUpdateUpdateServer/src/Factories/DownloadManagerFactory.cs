/*
 * Turns the stored server configuration and the bundles the clients report into a DownloadManager
 * for one bundle, either for updates or for patches. Both public methods share one builder. They
 * differ only in the remote directory name and in which of the bundle manager's directories
 * receives the files. The configuration is read anew at every call, and nothing is kept between
 * calls apart from the three injected collaborators.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Factories;
using Lanratra.AutoUpdate.Base.Helper;
using Lanratra.AutoUpdate.Base.Manager;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.UpdateServer.Environment;
using Lanratra.AutoUpdate.UpdateServer.Managers;

namespace Lanratra.AutoUpdate.UpdateServer.Factories
{
    /// <summary>
    /// Builds a DownloadManager per bundle from the server configuration's download server settings: it mirrors
    /// &lt;address&gt;/patches/&lt;version&gt; or &lt;address&gt;/updates/&lt;version&gt;, for each version of the bundle the clients
    /// report, into the bundle's patch or update directory.
    /// </summary>
    public class DownloadManagerFactory : IDownloadManagerFactory
    {
        /// <summary>
        /// Source of the server configuration; it is also handed on to each DownloadManager this
        /// factory builds.
        /// </summary>
        private readonly IDataAccessManager _dataAccessManager;
        /// <summary>
        /// Resolves a bundle to its IBundleManager, which supplies the local directories and the
        /// valid file list. It also supplies the installed main bundle used in the grouping.
        /// </summary>
        private readonly IBundleManagerFactory _bundleManagerFactory;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// The three stored dependencies are checked here, so a missing one fails when the factory
        /// is built rather than at the first download.
        /// </summary>
        public DownloadManagerFactory(IUpdateServerEnvironment updateServerEnvironment, IDataAccessManager dataAccessManager, IBundleManagerFactory bundleManagerFactory, IFileSystem fileSystem)
        {
            _dataAccessManager = dataAccessManager ?? throw new ArgumentNullException(nameof(dataAccessManager));
            _bundleManagerFactory = bundleManagerFactory ?? throw new ArgumentNullException(nameof(bundleManagerFactory));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public IDownloadManager CreateUpdateDownloadManager(BundleInformation bundleInformation, List<ClientInformation> clientInformationList)
        {
            // Returns null under the same conditions as CreateDownloadManager, so callers must
            // check the result before use.
            return CreateDownloadManager(bundleInformation, clientInformationList, DownloadManagerConfiguration.UPDATES_REMOTE_DIRECTORY, m => m.GetUpdateDirectoryInfo());
        }

        public IDownloadManager CreatePatchDownloadManager(BundleInformation bundleInformation, List<ClientInformation> clientInformationList)
        {
            // Takes the same path as the update case; only the remote directory constant and the
            // target directory getter differ.
            return CreateDownloadManager(bundleInformation, clientInformationList, DownloadManagerConfiguration.PATCHES_REMOTE_DIRECTORY, m => m.GetPatchDirectoryInfo());
        }

        /// <summary>
        /// Null when downloads are off (option Nothing, or no download server address).
        /// </summary>
        private IDownloadManager CreateDownloadManager(BundleInformation bundleInformation, List<ClientInformation> clientInformationList, string remoteDirectory, Func<IBundleManager, IDirectoryInfo> getDownloadDirectory)
        {
            // The configuration is read at each call, so a changed configuration applies to the
            // next manager built here.
            var configuration = _dataAccessManager.ServerConfigurationDAO.DataObject;
            var bundleManager = _bundleManagerFactory.GetBundleManager(bundleInformation);

            // A bundle without a bundle manager also yields null, besides the two cases named
            // above. Checking it here keeps getDownloadDirectory from ever receiving null.
            if (configuration.DownloadFromInternet == DownloadOption.Nothing || string.IsNullOrWhiteSpace(configuration.DownloadServerAddress) || bundleManager == null)
            {
                return null;
            }

            // A client that reports no bundles (an old agent) counts as having the main bundle.
            var validVersions = new BundleGroupingHelper(_bundleManagerFactory.GetInstalledMainBundleInformation(), clientInformationList.Where(c => c != null).ToList(), false)
                .GetGroupedBundles()
                .Where(b => b.Bundle == bundleInformation.Bundle && !string.IsNullOrWhiteSpace(b.Version))
                .Select(b => b.Version)
                .Distinct()
                .ToList();

            // Suppose clients report bundle B at versions 1.0, 1.0 and 2.0, plus entries for other
            // bundles or with blank versions. Then validVersions is [1.0, 2.0], so only those two
            // version folders are mirrored. A non-blank address that is not an absolute URI makes
            // new Uri throw UriFormatException instead of this method returning null.
            return new DownloadManager(_fileSystem, _dataAccessManager, new DownloadManagerConfiguration(
                bundleInformation,
                new Uri(configuration.DownloadServerAddress),
                new NetworkCredential(configuration.DownloadServerUser, configuration.DownloadServerPassword),
                configuration.DownloadServerSsl,
                remoteDirectory,
                getDownloadDirectory(bundleManager).FullName,
                validVersions,
                bundleManager.ValidFiles));
        }
    }
}
