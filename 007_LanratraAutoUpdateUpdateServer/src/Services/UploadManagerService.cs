/*
 * Serves update and patch files to clients from the directories named in the persisted update and
 * patch lists. The two lists are loaded into in-memory indexes, patches by bundle and update files
 * by bundle and product. Loading happens when the service is built and again whenever a Set method
 * stores a new list. Download methods look a file up in those indexes, check for a free download
 * slot with SessionHelper, open the file and then reserve the slot, which stays taken until the
 * client calls FinishedFile. The obsolete GetFile and CheckFile methods search every bundle for a
 * bare file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Web;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.UpdateServer.Helper;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.Services
{
    public class UploadManagerService : IUploadManagerService
    {
        private readonly IFileSystem _fileSystem;
        private readonly IDataAccessManager _dataAccessManager;
        private readonly SessionHelper _sessionHelper;
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(UpdateClientService));
        /// <summary>
        /// Patch files per bundle, holding only the .zip files of the listed directory;
        /// LoadPatchListInformation clears and rebuilds it.
        /// </summary>
        private readonly Dictionary<Bundle, List<IFileInfo>> _patchFiles = new Dictionary<Bundle, List<IFileInfo>>();
        /// <summary>
        /// Update files per bundle and product, with one file list per pair;
        /// LoadUpdateListInformation clears and rebuilds it.
        /// </summary>
        private readonly Dictionary<Bundle, Dictionary<Product, List<IFileInfo>>> _updateFiles = new Dictionary<Bundle, Dictionary<Product, List<IFileInfo>>>();

        public UploadManagerService(IFileSystem fileSystem, IDataAccessManager dataAccessManager, SessionHelper sessionHelper)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _dataAccessManager = dataAccessManager ?? throw new ArgumentNullException(nameof(dataAccessManager));
            _sessionHelper = sessionHelper ?? throw new ArgumentNullException(nameof(sessionHelper));

            var hostname = Dns.GetHostName();

            // Both indexes are filled here, so a new instance can serve files at once; loading can
            // also remove stale entries from the persisted lists.
            LoadPatchListInformation();
            LoadUpdateListInformation();
        }

        public void Dispose()
        {
        }

        public Stream DownloadUpdateFile(string file, string bundleAsString, string productAsString)
        {
            // Names match ignoring case; text that matches no member leaves default(Bundle) or
            // default(Product), and the lookup below decides whether that pair holds the file.
            Enum.TryParse(bundleAsString, true, out Bundle bundle);
            Enum.TryParse(productAsString, true, out Product product);

            // The file must appear in the loaded index for this bundle and product; otherwise an
            // exception is thrown before any slot is checked or taken.
            if (!_updateFiles.ContainsKey(bundle) || !_updateFiles[bundle].ContainsKey(product) ||
                !_updateFiles[bundle][product].Any(f => f.Name.Equals(file, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Exception($"No update file with filename {file} found for bundle {bundle} and product {product}");
            }

            // With no free slot the method returns an empty stream and reserves nothing; the
            // status set below tells the client why.
            if (!_sessionHelper.IsDownloadSlotAvailable())
            {
                // Mono's System.ServiceModel.Web has no WebFaultException<T>, so the 409 is set on the response itself.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Conflict;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = "Too many parallel downloads!";
                return Stream.Null;
            }

            // The check above guarantees a match, so First finds the same case-insensitive name.
            var updateFile = _updateFiles[bundle][product].First(f => f.Name.Equals(file, StringComparison.OrdinalIgnoreCase));
            _log.Info("DownloadUpdateFile",
                "Client " + _sessionHelper.GetClientInformationBySessionId()?.IPAdress + " is downloading update file " + updateFile.FullName + " for bundle " + bundleAsString + " and product " + productAsString + "...");

            // The file is opened before the slot is reserved, so if opening throws, no slot is
            // held.
            var fs = new FileStream(updateFile.FullName, FileMode.Open, FileAccess.Read);

            // The slot is taken once the file is open and stays reserved until the client calls
            // FinishedFile; this method never releases it.
            _sessionHelper.ReserveClientDownloadSlot();

            return fs;
        }

        public Stream DownloadPatchFile(string file, string bundleAsString)
        {
            Enum.TryParse(bundleAsString, true, out Bundle bundle);

            // Patches are looked up by bundle alone; a name that is not listed throws before the
            // slot check.
            if (!_patchFiles.ContainsKey(bundle) || !_patchFiles[bundle].Any(f => f.Name.Equals(file, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Exception($"No patch file with filename {file} found for bundle {bundle}!");
            }

            if (!_sessionHelper.IsDownloadSlotAvailable())
            {
                // Mono's System.ServiceModel.Web has no WebFaultException<T>, so the 409 is set on the response itself.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Conflict;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = "Too many parallel downloads!";
                return Stream.Null;
            }

            var patchFile = _patchFiles[bundle].First(f => f.Name.Equals(file, StringComparison.OrdinalIgnoreCase));
            _log.Info("DownloadUpdateFile",
                "Client " + _sessionHelper.GetClientInformationBySessionId()?.IPAdress + " is downloading patch file " + patchFile.Name + " for bundle " + bundleAsString + "...");
            var fs = new FileStream(patchFile.FullName, FileMode.Open, FileAccess.Read);

            // Taken once the file is open; released only through FinishedFile.
            _sessionHelper.ReserveClientDownloadSlot();

            return fs;
        }

        /// <summary>
        /// needed for old updateAgents, they use the same method as normal agents, only difference is, last install bundle patches or updates will be served
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [Obsolete]
        public Stream GetFile(string file)
        {
            // Delegates to GetFile64, so both names run the same search and return the same
            // stream.
            return GetFile64(file);
        }

        /// <summary>
        /// needed for old updateAgents, they use the same method as normal agents, only difference is, last install bundle patches or updates will be served
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [Obsolete]
        public Stream GetFile64(string file)
        {
            //first check patches, these are not product specific
            foreach (var bundle in GetAvailableBundles())
            {
                // Within each bundle, a matching patch is served before any product's update file,
                // and bundles are visited in the order GetAvailableBundles returns. Example: if
                // x.zip is both a patch and an update file in bundle A, the patch is returned.
                if (_patchFiles.ContainsKey(bundle) && _patchFiles[bundle].Any(f => f.Name.Equals(file, StringComparison.OrdinalIgnoreCase)))
                {
                    // The bundle is passed back as its name and parsed again by DownloadPatchFile,
                    // which repeats the lookup and takes the slot.
                    return DownloadPatchFile(file, bundle.ToString());
                }

                foreach (var product in GetAvailableProducts(bundle))
                {
                    if (_updateFiles.ContainsKey(bundle) && _updateFiles[bundle].ContainsKey(product) && _updateFiles[bundle][product].Any(f => f.Name.Equals(file, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Update files take the same round trip through names; the first bundle
                        // and product that contain the name win.
                        return DownloadUpdateFile(file, bundle.ToString(), product.ToString());
                    }
                }
            }

            throw new Exception("No patch or update file with filename " + file + " found for old updateAgent in any bundle!");
        }

        public void FinishedFile()
        {
            // Frees the slot taken by DownloadUpdateFile or DownloadPatchFile, pairing with their
            // ReserveClientDownloadSlot calls.
            _sessionHelper.ReleaseClientDownloadSlot();
        }

        /// <summary>
        /// Replaces the whole persisted update list, writes it and then rebuilds the index. New
        /// entries are served at once, and files missing from the new list stop being served. The
        /// reload may also prune outdated or empty entries from what was just written.
        /// </summary>
        public void SetUpdateListInformation(UpdateListInformation updateListInformation)
        {
            _dataAccessManager.UpdateListInformationDAO.DataObject = updateListInformation;
            _dataAccessManager.UpdateListInformationDAO.Write();

            LoadUpdateListInformation();
        }

        /// <summary>
        /// Patches follow the same sequence of store, write and reload; the reload drops entries
        /// whose directory is missing or holds no .zip file.
        /// </summary>
        public void SetPatchListInformation(PatchListInformation patchListInformation)
        {
            _dataAccessManager.PatchListInformationDAO.DataObject = patchListInformation;
            _dataAccessManager.PatchListInformationDAO.Write();

            LoadPatchListInformation();
        }

        /// <summary>
        /// method uses the same logic as the GetFile64 method, to make sure update file name is sych with patch and update version
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [Obsolete]
        public bool CheckFile64(string file)
        {
            //first check patches, these are not product specific
            foreach (var bundle in GetAvailableBundles())
            {
                // As in GetFile64, names are compared ignoring case.
                if (_patchFiles.ContainsKey(bundle) && _patchFiles[bundle].Any(f => f.Name.Equals(file, StringComparison.OrdinalIgnoreCase)))
                {
                    // Mirrors GetFile64's search order but only reports a match; no slot is
                    // checked or taken and no file is opened.
                    return true;
                }

                foreach (var product in GetAvailableProducts(bundle))
                {
                    if (_updateFiles.ContainsKey(bundle) && _updateFiles[bundle].ContainsKey(product) && _updateFiles[bundle][product].Any(f => f.Name.Equals(file, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
            }

            // False when no patch or update file in any bundle has the name, including when
            // nothing is loaded.
            return false;
        }

        [Obsolete]
        public bool CheckFile(string file)
        {
            return CheckFile64(file);
        }

        public void LoadUpdateListInformation()
        {
            // Pruning runs first so that, for each bundle and product, only the newest version
            // remains to be loaded into the index.
            RemoveObsoleteUpdatesFromUpdateList();

            // The files are loaded anew, so an update no longer listed is no longer served.
            _updateFiles.Clear();
            var removeListInformation = new UpdateListInformation();

            foreach (var updateInformation in _dataAccessManager.UpdateListInformationDAO.DataObject.UpdateList)
            {
                // A null entry, or one without a path, is logged and skipped but stays in the
                // persisted list.
                if (updateInformation?.Path == null)
                {
                    _log.Error("LoadUpdateListInformation", "UpdateInformation doesn't contain a valid path!");
                    continue;
                }

                var dirInfo = _fileSystem.DirectoryInfo.New(updateInformation.Path);
                var bundle = updateInformation.Bundle;
                var product = updateInformation.Product;

                // The directory must exist and contain at least one file matching *.*; otherwise
                // the entry is marked for removal below.
                if (dirInfo.Exists && dirInfo.GetFiles("*.*").Any())
                {
                    _log.Info("LoadUpdateListInformation", $"Loading updates for bundle {bundle} from {dirInfo.FullName}...");

                    var files = dirInfo.GetFiles("*.*");

                    if (!_updateFiles.ContainsKey(bundle))
                    {
                        _updateFiles[bundle] = new Dictionary<Product, List<IFileInfo>>();
                    }

                    // Assignment replaces any list already stored for this pair. If two entries
                    // with the same bundle and product survive pruning because their versions are
                    // equal, the later one in the list is served.
                    _updateFiles[bundle][product] = new List<IFileInfo>(files);
                    _log.Info("LoadUpdateListInformation", $"Loaded {files.Length} update files for bundle {bundle} and product {product} from {dirInfo.FullName}.");
                }
                else
                {
                    // Entries are collected and removed after the loop, so the list being
                    // enumerated is not changed inside the foreach.
                    removeListInformation.UpdateList.Add(updateInformation);
                    _log.Error("LoadUpdateListInformation", $"Update for Bundle {updateInformation.Bundle} and Product {updateInformation.Product} with version {updateInformation.Version} doesn't exists anymore or doesn't contain any files. Newer update available. Removing update!");
                }
            }

            if (removeListInformation.UpdateList.Any())
            {
                _dataAccessManager.UpdateListInformationDAO.RemoveUpdateListInformation(removeListInformation);
            }
        }

        /*
         * like the version server this server can save only save one update per bundle and product
         */
        private void RemoveObsoleteUpdatesFromUpdateList()
        {
            var removeListInformation = new UpdateListInformation();

            // Groups entries by bundle and product; a group with a single entry is left alone.
            var updates = _dataAccessManager.UpdateListInformationDAO.DataObject.UpdateList.GroupBy(g => new { g.Bundle, g.Product });

            foreach (var update in updates)
            {
                if (update.Count() > 1)
                {
                    _log.Error("RemoveObsoleteUpdatesFromUpdateList", $"Found multiple Updates for Bundle {update.Key.Bundle} and Product {update.Key.Product}. Removing obsolete updates.");

                    var updateList = update.ToList();

                    // Versions compare numerically, so 6.5.10 beats 6.5.9. Example: 6.5.1, 6.5.2
                    // and 6.5.2 give a maximum of 6.5.2, so only 6.5.1 is removed and both 6.5.2
                    // entries remain. A string that System.Version cannot parse, such as a single
                    // number, throws here.
                    var latestVersion = updateList.Max(g => new Version(g.Version));
                    foreach (var updateInfo in updateList)
                    {
                        if (new Version(updateInfo.Version) < latestVersion)
                        {
                            removeListInformation.UpdateList.Add(updateInfo);
                            _log.Error("RemoveObsoleteUpdatesFromUpdateList", $"Update for Bundle {updateInfo.Bundle} and Product {updateInfo.Product} with version {updateInfo.Version} is outdated. Newer update available. Removing update!");
                        }
                    }
                }
            }

            if (removeListInformation.UpdateList.Any())
            {
                _dataAccessManager.UpdateListInformationDAO.RemoveUpdateListInformation(removeListInformation);
            }
        }

        public void LoadPatchListInformation()
        {
            // Add patches from configuration; patches no longer listed are no longer served.
            _patchFiles.Clear();
            // Entries whose directory is missing or holds no .zip file are collected here and
            // removed from the persisted list after the loop; null entries and entries without a
            // path are only logged and skipped.
            var removePatchListInformation = new PatchListInformation();
            foreach (var patchInformation in _dataAccessManager.PatchListInformationDAO.DataObject.PatchList)
            {
                if (patchInformation?.Path == null)
                {
                    _log.Error("LoadPatchListInformation", "PatchInformation doesn't contain a valid path!");
                    continue;
                }

                var dirInfo = _fileSystem.DirectoryInfo.New(patchInformation.Path);
                var bundle = patchInformation.Bundle;

                // Only .zip files count, both for deciding whether the directory is usable and for
                // what is served.
                if (dirInfo.Exists && dirInfo.GetFiles("*.zip").Any())
                {
                    _log.Info("LoadPatchListInformation", $"Loading patches for bundle {bundle} from {dirInfo.FullName}...");

                    var files = dirInfo.GetFiles("*.zip");
                    // There is one list per bundle, so a later entry for the same bundle replaces
                    // the files of an earlier one.
                    _patchFiles[bundle] = new List<IFileInfo>(files);
                    _log.Info("LoadPatchListInformation", $"Loaded {files.Length} patch files for bundle {bundle} from {dirInfo.FullName}.");
                }
                else
                {
                    removePatchListInformation.PatchList.Add(patchInformation);
                    _log.Error("LoadUpdateListInformation", $"Patch path {patchInformation.Path} from patch information doesn't exists anymore or doesn't contain any files. Removed information from update information list!");
                }
            }

            if (removePatchListInformation.PatchList.Any())
            {
                _dataAccessManager.PatchListInformationDAO.RemovePatchListInformation(removePatchListInformation);
            }
        }

        /// <summary>
        /// Bundles with patches come first, in the order the patch index yields them, followed by
        /// bundles that only have updates; each bundle appears once.
        /// </summary>
        private List<Bundle> GetAvailableBundles()
        {
            var bundles = _patchFiles.Keys.ToList();

            foreach (var bundle in _updateFiles.Keys)
            {
                if (!bundles.Contains(bundle))
                {
                    bundles.Add(bundle);
                }
            }

            return bundles;
        }

        private List<Product> GetAvailableProducts(Bundle bundle)
        {
            var products = new List<Product>();

            // A bundle with no update files yields an empty list, so callers can loop without a
            // separate check.
            if (_updateFiles.TryGetValue(bundle, out var bundleDict))
            {
                products.AddRange(bundleDict.Keys);
            }

            return products;
        }
    }
}
