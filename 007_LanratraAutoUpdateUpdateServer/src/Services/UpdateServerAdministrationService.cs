/*
 * Serves the administration contract of the update server as a thin layer over shared state. Group
 * and client queries and edits go straight to GroupListInformationDAO, and list changes are pushed
 * through the upload manager. Online checks, manual downloads and distribution are handed to the
 * download scheduler, whose callbacks fill the progress counters read back here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanratra.AutoUpdate.Base.Extensions;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.ServiceContracts;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using SolneDor.Base;
using SolneDor.UpdateServer.ServiceContracts;

namespace Lanratra.AutoUpdate.UpdateServer.Services
{
    public class UpdateServerAdministrationService : IUpdateServerAdministrationContract, IDisposable
    { 
        #region members
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof (UpdateServerAdministrationService));

        private readonly IDataAccessManager _dataAccessManager;
        private readonly IUploadManagerContract _uploadManager;
        private readonly IDownloadSchedulerService _downloadSchedulerService;

        #endregion

        #region constructors
        /// <summary>
        /// All three dependencies are required; a null one fails construction at once.
        /// </summary>
        public UpdateServerAdministrationService(IDataAccessManager dataAccessManager, IUploadManagerContract uploadManager, IDownloadSchedulerService downloadSchedulerService)
        {
            if (dataAccessManager == null) throw new ArgumentNullException("dataAccessManager");
            if (downloadSchedulerService == null) throw new ArgumentNullException("downloadSchedulerService");
            if (uploadManager == null) throw new ArgumentNullException("uploadManager");
            _dataAccessManager = dataAccessManager;
            _downloadSchedulerService = downloadSchedulerService;
            _uploadManager = uploadManager;
        }
        #endregion

        #region BaseService
        /// <summary>
        /// Set by the scheduler's download-finished handlers.
        /// </summary>
        public DateTime GetLastSuccessfulDownloadTime()
        {
            return _dataAccessManager.GroupListInformationDAO.LastSuccessfulDownload.TrimMinMax();
        }

        /// <summary>
        /// Set by the scheduler after each bundle check that ran without error and whenever a
        /// download starts.
        /// </summary>
        public DateTime GetLastSuccessfulConnectTime()
        {
            return _dataAccessManager.GroupListInformationDAO.LastSuccessfulConnection.TrimMinMax();
        }

        #endregion

        #region client list

        /// <summary>
        /// ToArray builds a new array from the DAO's client list for the caller.
        /// </summary>
        public ClientInformation[] GetAllClients()
        {
            return _dataAccessManager.GroupListInformationDAO.GetClientInformation().ToArray();
        }

        public GroupListInformation GetAllGroupsWithClients()
       {
            return _dataAccessManager.GroupListInformationDAO.GetAllGroups();
        }

        public bool GroupExists(string groupName)
        {
            return _dataAccessManager.GroupListInformationDAO.GroupExists(groupName);
        }

        public bool AddOrUpdateGroup(GroupInformation updatedOrNewGroup)
        {
            return _dataAccessManager.GroupListInformationDAO.AddOrUpdateGroup(updatedOrNewGroup);
        }

        public bool DeleteFollowingClients(List<string> clientsToDelete)
        {
            return _dataAccessManager.GroupListInformationDAO.DeleteFollowingClients(clientsToDelete);
        }

        public bool DeleteGroup(string groupName)
        {
            return _dataAccessManager.GroupListInformationDAO.DeleteGroup(groupName);
        }

        public bool RenameGroup(string oldName, string newName)
        {
            return _dataAccessManager.GroupListInformationDAO.RenameGroup(oldName, newName);
        }

        #endregion

        #region update information
        public void SetUpdateListInformation(UpdateListInformation updateListInformation)
        {
            // The log entry is written only if the upload manager returns without throwing.
            _uploadManager.SetUpdateListInformation(updateListInformation);
            _log.Info("SetUpdateListInformation", "Wrote new configuration for updateListInformation.");
        }

        public void SetPatchListInformation(PatchListInformation patchListInformation)
        {
            _uploadManager.SetPatchListInformation(patchListInformation);
            _log.Info("SetUpdateListInformation", "Wrote new configuration for patchListInformation.");
        }

        public UpdateListInformation GetUpdates()
        {
            return _dataAccessManager.UpdateListInformationDAO.DataObject;
        }

        public PatchListInformation GetPatches()
        {
            return _dataAccessManager.PatchListInformationDAO.DataObject;
        }

        /// <summary>
        /// Only asks whether new patches exist online; no download is started and no retry is
        /// scheduled.
        /// </summary>
        public bool CheckForPatchesOnline()
        {
            return _downloadSchedulerService.CheckForPatchesOnline();
        }

        public bool CheckForUpdatesOnline()
        {
            return _downloadSchedulerService.CheckForUpdatesOnline();
        }

        /// <summary>
        /// Built from four separate reads of values the scheduler's progress callback writes during
        /// a download; after it finishes, CurrentFileDownload is -1 and the counts are 0.
        /// </summary>
        public DownloadProgress GetPatchDownloadProgress()
        {
            return new DownloadProgress()
            {
                DownloadInProgress = _dataAccessManager.GroupListInformationDAO.PatchDownloadInProgress,
                NumberOfDownloadableFiles = _dataAccessManager.GroupListInformationDAO.NumberOfDownloadablePatchFiles,
                PercentOfCurrentFileDownload = _dataAccessManager.GroupListInformationDAO.PercentOfCurrentPatchFileDownload,
                CurrentFileDownload = _dataAccessManager.GroupListInformationDAO.CurrentPatchFile
            };
        }

        public DownloadProgress GetUpdateDownloadProgress()
        {
            return new DownloadProgress()
            {
                DownloadInProgress = _dataAccessManager.GroupListInformationDAO.UpdateDownloadInProgress,
                NumberOfDownloadableFiles = _dataAccessManager.GroupListInformationDAO.NumberOfDownloadableUpdateFiles,
                PercentOfCurrentFileDownload = _dataAccessManager.GroupListInformationDAO.PercentOfCurrentUpdateFileDownload,
                CurrentFileDownload = _dataAccessManager.GroupListInformationDAO.CurrentUpdateFile
            };
        }

        public bool StartDistributingPatchesAndUpdate()
        {
            // Publishes files held back for manual distribution and, on success, clears both
            // availability flags, so UpdateOrPatchesReadyForDistribution then returns false.
            return _downloadSchedulerService.WriteUpdateAndPatchListInformation();
        }

        public bool UpdateOrPatchesReadyForDistribution()
        {
            // A configuration that was never loaded is treated as nothing being ready.
            if (_dataAccessManager.ServerConfigurationDAO.DataObject == null)
            {
                return false;
            }

            // Either flag is set by the scheduler when a download finishes under an option other
            // than Instant or Schedule.
            return _dataAccessManager.ServerConfigurationDAO.DataObject.OnlinePatchesAvailable || _dataAccessManager.ServerConfigurationDAO.DataObject.OnlineUpdatesAvailable;
        }

        public void StartDownloadOfUpdatesOrPatches()
        {
            // With the option Nothing, or a configuration that was never loaded, a manual trigger is
            // ignored without any log entry or error.
            if (_dataAccessManager.ServerConfigurationDAO.DataObject != null &&
                _dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet != Lanratra.AutoUpdate.Base.Enums.DownloadOption.Nothing)
            {
                _log.Info("StartDownloadOfUpdatesOrPatches", " Download of updates and patches were triggered manually.");
                // Both checks always run one after the other and their results are dropped; they
                // share the scheduler's state with RunService, so a failed check here also moves
                // its next run to a retry time.
                _downloadSchedulerService.CheckAndDownloadPatches();
                _downloadSchedulerService.CheckAndDownloadUpdates();
            }
        }
        #endregion

        #region private helper

        /// <summary>
        /// Writes the group, patch and update lists; an exception is logged at info level and not
        /// rethrown, and the writes after it are skipped.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _dataAccessManager.GroupListInformationDAO.Write();
                _dataAccessManager.PatchListInformationDAO.Write();
                _dataAccessManager.UpdateListInformationDAO.Write();
            }
            catch (Exception ex)
            {
                _log.Info("Dispose", $"Exception in Dispose! Message: {ex}");
            }
        }
        #endregion
    }
}
