using System.Collections.Generic;
using System.IO.Abstractions;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.Base.Manager
{
    /// <summary>
    /// Knows one product bundle: whether and how it is installed, and where its patches and updates are kept.
    /// </summary>
    public interface IBundleManager
    {
        Bundle Bundle { get; }
        /// <summary>
        /// A main bundle (VMS, Ocularis) is the one the server itself belongs to.
        /// </summary>
        bool IsMainBundle { get; }
        /// <summary>
        /// Parts of the file names of this bundle's patches and updates.
        /// </summary>
        List<string> ValidFiles { get; }
        /// <summary>
        /// Null when the bundle is not installed.
        /// </summary>
        BundleInformation GetInstalledBundleInformation();
        IDirectoryInfo GetPatchDirectoryInfo();
        IDirectoryInfo GetUpdateDirectoryInfo();
        UpdateListInformation GetUpdateListInformationFromFiles(List<IFileInfo> files, bool deleteAlreadyExtractedFolders);
    }
}
