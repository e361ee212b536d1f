using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Lanratra.AutoUpdate.Base.Factories;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.Base.Manager
{
    /// <summary>
    /// Adds update .zip files to an update list through the manager of the bundle they belong to.
    /// </summary>
    public class UpdateManager
    {
        private readonly IFileSystem _fileSystem;
        private readonly IBundleManagerFactory _bundleManagerFactory;

        public UpdateManager(IFileSystem fileSystem, IBundleManagerFactory bundleManagerFactory)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _bundleManagerFactory = bundleManagerFactory ?? throw new ArgumentNullException(nameof(bundleManagerFactory));
        }

        /// <summary>
        /// Copies the update into the update directory of the installed bundle whose name its file name holds (else of the
        /// main bundle), unpacks it there and lists it in place of the entry for the same bundle and product. The given file
        /// stays where it is. A file name that gives no product or version is refused before anything is copied.
        /// </summary>
        public void AddUpdateInformation(UpdateListInformation updateListInformation, IFileInfo updateFile)
        {
            var bundleInformation = _bundleManagerFactory.GetInstalledBundleInformationList(true).FirstOrDefault(b => updateFile.Name.IndexOf(b.Bundle.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                                    ?? _bundleManagerFactory.GetInstalledMainBundleInformation()
                                    ?? throw new Exception($"No bundle for update file {updateFile.Name} found!");
            var bundleManager = _bundleManagerFactory.GetBundleManager(bundleInformation);
            var (product, version) = BaseBundleManager.ReadUpdateName(updateFile.Name);

            if (product == null || version.Length == 0)
            {
                throw new Exception($"Update file {updateFile.Name} names no product or version of bundle {bundleManager.Bundle}!");
            }

            var copy = updateFile.CopyTo(_fileSystem.Path.Combine(bundleManager.GetUpdateDirectoryInfo().FullName, updateFile.Name), true);
            var updates = bundleManager.GetUpdateListInformationFromFiles(new List<IFileInfo> { copy }, true).UpdateList;

            foreach (var update in updates)
            {
                updateListInformation.UpdateList.RemoveAll(u => u.Bundle == update.Bundle && u.Product == update.Product);
                updateListInformation.UpdateList.Add(update);
            }
        }
    }
}
