/*
 * Creates separate download managers for updates and for patches. Each manager is built for one
 * bundle and a list of clients.
 */
using System.Collections.Generic;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.UpdateServer.Managers;

namespace Lanratra.AutoUpdate.UpdateServer.Factories
{
    public interface IDownloadManagerFactory
    {
        IDownloadManager CreateUpdateDownloadManager(BundleInformation bundleInformation, List<ClientInformation> clientInformationList);
        IDownloadManager CreatePatchDownloadManager(BundleInformation bundleInformation, List<ClientInformation> clientInformationList);
    }
}
