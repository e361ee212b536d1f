using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.Serializer;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public class PatchListInformationDAO : BaseDAO<PatchListInformation>, IPatchListInformationDAO
    {
        public PatchListInformationDAO(IFileSystem fileSystem, string fileName) : base(new PatchSerializer(fileSystem, fileName))
        {
        }

        // Patches
        #region Patches
        // -------

        public void AddToPatchListInformation(BundleInformation bundleInformation, List<IFileInfo> newPatchFileInfos)
        {
            foreach (var patchFileInfo in newPatchFileInfos)
            {
                var productVersionPatchInformation = DataObject.PatchList.Where(information =>
                        information.ProductInformation.ProductVersion.Product.Equals(
                            bundleInformation.ProductInformation.ProductVersion.Product) &&
                        information.ProductInformation.ProductVersion.Version.Equals(
                            bundleInformation.ProductInformation.ProductVersion.Version))
                    .SingleOrDefault() as PatchInformation;

                if (productVersionPatchInformation == null)
                {
                    productVersionPatchInformation = new PatchInformation()
                    {
                        ProductInformation = bundleInformation.ProductInformation,
                        PatchFileInfos = new List<IFileInfo>()
                    };
                    DataObject.PatchList.Add(productVersionPatchInformation);
                }

                if (!productVersionPatchInformation.PatchFileInfos.SynchronizedExists(patchFileInfo))
                {
                    _log.Trace(nameof(Read), $"Add patch file {patchFileInfo.FullName}");
                    productVersionPatchInformation.PatchFileInfos.SynchronizedAdd(patchFileInfo);
                }
            }
        }

        public void RemovePatchListInformation(PatchListInformation patchListInformationToRemove)
        {
            _log.Debug(nameof(RemovePatchListInformation), $"Removing from PatchList");
            bool removed = DataObject.PatchList.Remove(patchListInformationToRemove);
            _log.Debug(nameof(RemovePatchListInformation),
                removed ? $"Removed" : "Failed to remove from DataObject.PatchList");
        }

        // -------
        #endregion

        // Group
        // ---------
        #region Group
        public PatchInformation GetGroupPatchInformation(GroupInformation clientGroup, int delay, bool readyStateInDefaultGroup, BundleInformation bundleInformation)
        {
            _log.SystemInfo(nameof(GetGroupPatchInformation), $"Find a updatable patch for {clientGroup.GroupName}");
            ProductInformation productInformation = null;

            if (!clientGroup.Restart)
            {
                if (clientGroup.WantedSolneDorProduct.Equals("default"))
                {
                    productInformation = bundleInformation.ProductInformation;
                    _log.Trace(nameof(GetGroupPatchInformation), $"override is default, use main product");
                }
                else
                {
                    // For example, "A → B" splits into ["A", "B"], and only the second part is
                    // compared.
                    string[] tempCurrentGroupProductVersion = clientGroup.WantedSolneDorProduct.Split(
                            new[] {$" {(char)Symbol.ARROW} ", $" {(char)Symbol.DOUBLE_ARROW} "}, StringSplitOptions.RemoveEmptyEntries);
                    if (tempCurrentGroupProductVersion.Length > 1 &&
                        tempCurrentGroupProductVersion[1].ToString()
                        .Equals(bundleInformation.ProductInformation?.ProductVersion.ToString()))
                        productInformation = bundleInformation.ProductInformation;
                    else
                        _log.Trace(nameof(GetGroupPatchInformation), $"override " + clientGroup.WantedSolneDorProduct + $" is not in (x -> " + bundleInformation.ProductInformation?.ProductVersion.ToString() + ") format or old equal to new productVersion");
                }
            }
            else
                _log.Trace(nameof(GetGroupPatchInformation), "restart in client section detected, set product information to null");

            PatchInformation returnPatchInformation = null;
            _log.Debug(nameof(GetGroupPatchInformation), $"Count of patches {DataObject.PatchList.Count}");

            PatchInformation productVersionPatchInformation = new PatchInformation();
            if (productInformation != null)
            {
                productVersionPatchInformation = DataObject.PatchList.Where(information =>
                        information.ProductInformation.ProductVersion.Product.Equals(productInformation.ProductVersion.Product) &&
                        information.ProductInformation.ProductVersion.Version.Equals(productInformation.ProductVersion.Version))
                    .SingleOrDefault() as PatchInformation;
            }
            else
            {
                // An empty list leaves the empty new PatchInformation, which then yields no file
                // infos.
                if (DataObject.PatchList.Count != 0)
                {
                    _log.Trace(nameof(GetGroupPatchInformation), "override price set back to default");
                    productVersionPatchInformation = DataObject.PatchList.FirstOrDefault();
                }
            }
            if (productVersionPatchInformation != null)
            {
                _log.Debug(nameof(GetGroupPatchInformation), $"Count of patch file infos {productVersionPatchInformation.PatchFileInfos.Count}");
                foreach (var patchFileInfo in productVersionPatchInformation.PatchFileInfos)
                {

                    // The group waits until its step reaches the client's index, so clients
                    // earlier in the group get patches first.
                    if (clientGroup.CurrentUpdateOrPatchStep >= delay)
                    {
                        _log.Trace(nameof(GetGroupPatchInformation),
                            $"Checking Patch {patchFileInfo.FullName}");
                        // While the group is in progress or done, the whole set is returned at
                        // once; the Installing state qualifies only when the default group is
                        // ready.
                        if (clientGroup.State == CheckForPatchUpdateSiteState
                                .ClientIsDownloadingOrInstallingThePatchOrFinishedSuccessfully ||
                            clientGroup.State == CheckForPatchUpdateSiteState
                                .ClientSuccessfullyInstalledThePatch ||
                            clientGroup.State == CheckForPatchUpdateSiteState
                                .ClientSuccessfullyDownloadedThePatch ||
                            (clientGroup.State == CheckForPatchUpdateSiteState
                                 .ClientIsInstallingThePatch &&
                             readyStateInDefaultGroup))
                        {
                            _log.Trace(nameof(GetGroupPatchInformation), $"Automatically next Patch, client state {clientGroup.State.ToString()}");
                            returnPatchInformation = productVersionPatchInformation;
                            break;
                        }

                        // Otherwise the set is returned only if it contains the group's most
                        // recent patch file.
                        if (patchFileInfo.FullName.Equals(clientGroup.MostRecentPatchFileName))
                        {
                            _log.Trace(nameof(GetGroupPatchInformation), $"Do the patch");
                            returnPatchInformation = productVersionPatchInformation;
                            break;
                        }

                        _log.Trace(nameof(GetGroupPatchInformation), $"Not the patch");
                        _log.Trace(nameof(GetGroupPatchInformation), $"Client /{patchFileInfo.FullName}/ Server /{clientGroup.MostRecentPatchFileName}/");
                    }
                }
            }
            return returnPatchInformation;
        }
        #endregion
        // ---------

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(PatchListInformationDAO));
    }
}
