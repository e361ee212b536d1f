using System;
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.Serializer;
using System.IO.Abstractions;
using System.Linq;
using Lanratra.AutoUpdate.Base.Enums;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public partial class UpdateListInformationDAO : BaseDAO<UpdateListInformation>, IUpdateListInformationDAO
    {
        public UpdateListInformationDAO(IFileSystem fileSystem, string fileName) : base(new UpdateSerializer(fileSystem, fileName))
        {
        }

        // Group
        #region Group
        public UpdateInformation GetGroupUpdateInformation(GroupInformation clientGroup, int delay, bool readyStateInDefaultGroup, BundleInformation fallbackBundleInformation, ProductInformation productInformation)
        {
            _log.SystemInfo(nameof (GetGroupUpdateInformation), $"Find a updatable update for {clientGroup.GroupName}");

            if (clientGroup.Restart)
            {
                _log.Trace(nameof(GetGroupUpdateInformation), "Restart in client section detected, set product information to null");
                productInformation = null;
            }
            else if (!String.IsNullOrEmpty(clientGroup.WantedSolneDorProduct) && !clientGroup.WantedSolneDorProduct.Equals("default"))
            {
                string[] tempCurrentGroupProductVersion = clientGroup.WantedSolneDorProduct.Split(
                        new[] { $" {(char)Symbol.ARROW} ", $" {(char)Symbol.DOUBLE_ARROW} " }, StringSplitOptions.RemoveEmptyEntries);
                // productInformation must be non-null here, otherwise ProductVersion throws.
                if (tempCurrentGroupProductVersion.Length > 1 &&
                    tempCurrentGroupProductVersion[1].ToString()
                    .Equals(productInformation.ProductVersion.ToString()))
                    productInformation = fallbackBundleInformation.ProductInformation;
                else
                    _log.Trace(nameof(GetGroupUpdateInformation), "override " + clientGroup.WantedSolneDorProduct + $" is not in (x -> " + productInformation.ProductVersion.ToString() + ") format or old equal to new productVersion");
            }
            else if (clientGroup.WantedSolneDorProduct != null && clientGroup.WantedSolneDorProduct.Equals("default"))
            {
                productInformation = fallbackBundleInformation.ProductInformation;
                _log.Trace(nameof(GetGroupUpdateInformation), $"override is default, use main product");
            }

            UpdateInformation returnUpdateInformation = null;
            _log.Debug(nameof(GetGroupUpdateInformation), $"Count of updates {DataObject.UpdateList.Count}");

            UpdateInformation productVersionUpdateInformation = new UpdateInformation();
            if (productInformation != null)
            {
                productVersionUpdateInformation = DataObject.UpdateList.Where(information =>
                        information.ProductInformation.ProductVersion.Product.Equals(productInformation.ProductVersion.Product) &&
                        information.ProductInformation.ProductVersion.Version.Equals(productInformation.ProductVersion.Version))
                    .SingleOrDefault() as UpdateInformation;
            }
            else
            {
                if (DataObject.UpdateList.Count != 0)
                {
                    _log.Trace(nameof(GetGroupUpdateInformation), "override price set back to default");
                    productVersionUpdateInformation = DataObject.UpdateList.FirstOrDefault();
                }
            }
            if (productVersionUpdateInformation != null)
            {
                _log.Debug(nameof(GetGroupUpdateInformation), $"Count of update file infos {productVersionUpdateInformation.UpdateFileInfos.Count}");
                foreach (var updateFileInfo in productVersionUpdateInformation.UpdateFileInfos)
                {
                    
                    if (clientGroup.CurrentUpdateOrPatchStep >= delay)
                    {
                        _log.Trace(nameof(GetGroupUpdateInformation), $"Checking Update {updateFileInfo.FullName} Current product {productInformation?.ProductVersion.ToString()}");
                        // Unlike patches, it is the Installed state that also requires the default
                        // group to be ready.
                        if (clientGroup.State == CheckForPatchUpdateSiteState
                                .ClientIsDownloadingOrInstallingTheUpdateOrFinishedSuccessfully ||
                            clientGroup.State == CheckForPatchUpdateSiteState
                                .ClientIsInstallingTheUpdate || 
                            clientGroup.State == CheckForPatchUpdateSiteState
                                .ClientSuccessfullyDownloadedTheUpdate ||
                            (clientGroup.State == CheckForPatchUpdateSiteState
                                 .ClientSuccessfullyInstalledTheUpdate &&
                             readyStateInDefaultGroup))
                        {
                            _log.Trace(nameof(GetGroupUpdateInformation), $"Automatically next Update, client state {clientGroup.State.ToString()}");
                            returnUpdateInformation = productVersionUpdateInformation;
                            break;
                        }

                        if (updateFileInfo.FullName.Equals(clientGroup.MostRecentUpdateFileName))
                        {
                            _log.Trace(nameof(GetGroupUpdateInformation), $"Do the update");
                            returnUpdateInformation = productVersionUpdateInformation;
                            break;
                        }

                        _log.Trace(nameof(GetGroupUpdateInformation), $"Not the update");
                        _log.Trace(nameof(GetGroupUpdateInformation), $"Client /{updateFileInfo.FullName}/ Server /{clientGroup.MostRecentUpdateFileName}/");
                    }
                }
            }
            return returnUpdateInformation;
        }
        #endregion
        // ---------

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(UpdateListInformationDAO));
    }
}
