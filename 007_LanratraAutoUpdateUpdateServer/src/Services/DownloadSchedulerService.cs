/*
 * Runs the update server's periodic download of patches and updates from the internet, and the
 * manual distribution of files already on disk. RunService polls every five seconds and rereads
 * the server configuration on each pass. Once the scheduled time has passed, it calls
 * CheckAndDownloadPatches and CheckAndDownloadUpdates, which build a download manager for each
 * grouped bundle and start background downloads. The finish callbacks reset the progress counters
 * kept in GroupListInformationDAO. They then either register the downloaded files in the patch and
 * update lists at once, or mark them as available for a later call to
 * WriteUpdateAndPatchListInformation. The schedule, the retry counter and the in-progress flags
 * are shared by the polling loop, the public check methods and the download callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Factories;
using Lanratra.AutoUpdate.Base.Helper;
using Lanratra.AutoUpdate.Base.Manager;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.UpdateServer.Environment;
using Lanratra.AutoUpdate.UpdateServer.Factories;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.Services
{
    public class DownloadSchedulerService : IDownloadSchedulerService, IDisposable
    {
        #region members

        /// <summary>
        /// Name of a marker file looked for in the directory of the executing assembly;
        /// EvaluateGlobalRestart turns its presence into a group restart flag and then deletes it.
        /// </summary>
        private const string RESTART_FILE = "restart";
        /// <summary>
        /// Counts calls to SetRetryScheduleTime; it is private and is set back to 0 only when it
        /// reaches 3 inside that method.
        /// </summary>
        private int _retry;
        /// <summary>
        /// Local time after which RunService runs the next check; written by SetScheduleTime, which
        /// SetRetryScheduleTime and RunService both call.
        /// </summary>
        private DateTime _nextSchedulerTime;

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof (UpdateClientService));
        private readonly IFileSystem _fileSystem;
        
        private readonly IDataAccessManager _dataAccessManager;
        private readonly IUploadManagerService _uploadManagerService;
        private readonly IBundleManagerFactory _bundleManagerFactory;
        private readonly IDownloadManagerFactory _downloadManagerFactory;
        #endregion

        #region constructor
        /// <summary>
        /// Every argument is checked for null before anything is stored, so a partly built service
        /// is never used by EvaluateGlobalRestart.
        /// </summary>
        public DownloadSchedulerService(IFileSystem fileSystem, IUpdateServerEnvironment updateServerEnvironment, IDataAccessManager dataAccessManager, IUploadManagerService uploadManagerService, IBundleManagerFactory bundleManagerFactory)
        {
            if (updateServerEnvironment == null) throw new ArgumentNullException("updateServerEnvironment");
            if (dataAccessManager == null) throw new ArgumentNullException("dataAccessManager");
            if (uploadManagerService == null) throw new ArgumentNullException("uploadManagerService");
            if (bundleManagerFactory == null) throw new ArgumentNullException("bundleManagerFactory");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem");
            _dataAccessManager = dataAccessManager;
            _uploadManagerService = uploadManagerService;
            _bundleManagerFactory = bundleManagerFactory;
            _fileSystem = fileSystem;
            // The download manager factory is built here from the same data access manager, bundle
            // manager factory and file system, so the download managers it creates work on the
            // state this class reads.
            _downloadManagerFactory = new DownloadManagerFactory(updateServerEnvironment, dataAccessManager, bundleManagerFactory, fileSystem);

            // Must come after _fileSystem and _dataAccessManager are assigned, because the restart
            // check reads both.
            EvaluateGlobalRestart();
        }
        #endregion

        #region services
        /// <summary>
        /// Loops until the token is cancelled, taking a fresh look at the configuration on every
        /// pass so changes take effect without a restart.
        /// </summary>
        public async Task RunService(CancellationToken token)
        {
            try
            {
                // Snapshot of the configured time in milliseconds, compared on each pass to notice
                // when it is changed.
                long currentDownloadTime = _dataAccessManager.ServerConfigurationDAO.DataObject.TimeDownloadFromInternet;
                // The milliseconds are read as a time of day: 9,000,000 ms is 2.5 hours and
                // schedules 02:30 today, which is due at once if that time has already passed.
                SetScheduleTime(TimeSpan.FromMilliseconds(_dataAccessManager.ServerConfigurationDAO.DataObject.TimeDownloadFromInternet));
                DownloadOption currentDownloadOption = _dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet;
                _log.Info("RunService", $"Downloads option is: {currentDownloadOption}.");

                while (!token.IsCancellationRequested)
                {
                    // A changed download option is only logged here; the schedule stays as it was.
                    if (currentDownloadOption != _dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet)
                    {
                        currentDownloadOption = _dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet;
                        _log.Info("RunService", $"Downloads option changed to: {currentDownloadOption}.");
                    }

                    // With Nothing the checks are skipped, but the loop keeps polling so a later
                    // switch to another option is picked up within five seconds.
                    if (currentDownloadOption != DownloadOption.Nothing)
                    {
                        // A new configured time replaces any pending retry time, because
                        // SetScheduleTime overwrites _nextSchedulerTime.
                        if (currentDownloadTime !=
                            _dataAccessManager.ServerConfigurationDAO.DataObject.TimeDownloadFromInternet)
                        {
                            SetScheduleTime(TimeSpan.FromMilliseconds(_dataAccessManager.ServerConfigurationDAO.DataObject
                                .TimeDownloadFromInternet));
                            currentDownloadTime =
                                _dataAccessManager.ServerConfigurationDAO.DataObject.TimeDownloadFromInternet;
                        }

                        // Strictly later than the scheduled time: with a schedule of 02:30, the
                        // pass at 02:30:03 runs the checks.
                        if (DateTime.Now > _nextSchedulerTime)
                        {
                            _log.Info("RunService", "Checking for new updates or patches!");

                            // The non-short-circuit & makes the update check run even when the
                            // patch check fails. The schedule moves on to the configured time of
                            // day when both succeed, and also when a check was refused (no valid
                            // service contract, downloads disabled) and no retry was set; before
                            // any client has connected it stays due.
                            if (CheckAndDownloadPatches() & CheckAndDownloadUpdates() ||
                                _nextSchedulerTime <= DateTime.Now && _dataAccessManager.GroupListInformationDAO.GetClientInformation().Any())
                            {
                                // The configured time, not a retry's, is the next check: today's
                                // if it is still ahead, else tomorrow's.
                                SetScheduleTime(TimeSpan.FromMilliseconds(_dataAccessManager.ServerConfigurationDAO.DataObject.TimeDownloadFromInternet));
                                if (_nextSchedulerTime <= DateTime.Now)
                                    _nextSchedulerTime = _nextSchedulerTime.AddDays(1);
                                _log.Info("RunService", "Set next check to: " +
                                                        _nextSchedulerTime.ToShortTimeString());
                            }
                        }
                    }
                    // The five-second delay bounds how late a due check starts; a cancellation
                    // during the delay raises an exception that ends the loop through the catch
                    // below.
                    await Task.Delay(TimeSpan.FromSeconds(5), token);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including the one from a cancelled delay, ends RunService for
                // good after being logged; nothing here starts the loop again.
                _log.Error("RunService", $"Exception in RunService! Message: {ex}");
            }
        }
        #endregion

        #region helper
        /// <summary>
        /// Writes the group, patch and update lists through their DAOs; an exception from any step
        /// is logged and not rethrown, and the steps after it are skipped.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _dataAccessManager.GroupListInformationDAO.Dispose();
                _dataAccessManager.GroupListInformationDAO.Write();
                _dataAccessManager.PatchListInformationDAO.Write();
                _dataAccessManager.UpdateListInformationDAO.Write();
            }
            catch (Exception ex)
            {
                _log.Error("Dispose", $"Exception in Dispose! Message: {ex}");
            }
        }

        /// <summary>
        /// Only the days, hours and minutes of nextTime are used, so 02:30:45 becomes 02:30:00;
        /// RunService adds a day itself when it needs the next occurrence.
        /// </summary>
        private void SetScheduleTime(TimeSpan nextTime)
        {
            // Builds a time on today's date, so a time of day that is already past is due
            // immediately; whole days are added, so 25 hours gives 01:00 tomorrow.
            _nextSchedulerTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month,DateTime.Now.Day,nextTime.Hours,nextTime.Minutes,0,0).AddDays(nextTime.Days);
            _log.Info("RunService", "Set next check at: " + _nextSchedulerTime.ToShortTimeString());
        }

        private void SetRetryScheduleTime()
        {
            // First and second calls give a random retry time; the third uses the configured time
            // of day and starts the count again, e.g. 1 → retry, 2 → retry, 3 → configured time
            // and 0.
            _retry++;
            if (_retry >= 3)
            {
                SetScheduleTime(TimeSpan.FromMilliseconds(_dataAccessManager.ServerConfigurationDAO.DataObject.TimeDownloadFromInternet));
                _retry = 0;
#pragma warning disable S3457 // Format specifiers should be used correctly
                _log.Info("RunService", $"Ftp server busy or offline after 3 retries! Set next check to: {_nextSchedulerTime.ToShortTimeString()}");
#pragma warning restore S3457 // Format specifiers should be used correctly
            }
            else
            {
                // Random offset of 30 to 60 minutes from now; past midnight it lands tomorrow.
                SetScheduleTime(DateTime.Now.TimeOfDay.Add(TimeSpan.FromMilliseconds(new Random().Next(30*60*1000,60*60*1000))));
#pragma warning disable S3457 // Format specifiers should be used correctly
                _log.Info("RunService", $"Ftp server busy or offline! Set next check to: {_nextSchedulerTime.ToShortTimeString()}");
#pragma warning restore S3457 // Format specifiers should be used correctly
            }
        }

        /// <summary>
        /// Returns false when a patch download is already running, no client has connected, no
        /// client has a current service contract, a bundle has patch downloads disabled, or a check
        /// failed (which also sets a retry time). Returns true otherwise, including when downloads
        /// were started in the background.
        /// </summary>
        public bool CheckAndDownloadPatches()
        {
            if (_dataAccessManager.GroupListInformationDAO.PatchDownloadInProgress)
            {
                _log.Warn("CheckAndDownloadPatches", "Check for patches ignored because download is currently in progress!");
                return false;
            }

            if (!_dataAccessManager.GroupListInformationDAO.GetClientInformation().Any())
            {
                _log.Info("CheckAndDownloadPatches", "Check for patches ignored because no updateAgent has ever connected yet!");
                return false;
            }

            // One client whose contract date is on or after now is enough, since the latest
            // contract date among all clients is compared.
            if (!CheckIfDateIsCoveredByClientSmaDates(_dataAccessManager.GroupListInformationDAO.GetClientInformation(), DateTime.Now))
            {
                _log.Error("CheckAndDownloadPatches", "Check for patches ignored because no valid SMA available.");
                return false;
            }

            // The first bundle that is disabled or fails ends the loop, so later bundles are not
            // checked in that call.
            foreach (BundleInformation bundle in _dataAccessManager.GroupListInformationDAO.GetGroupedBundleInformationList(_bundleManagerFactory.GetInstalledMainBundleInformation(), true))
            {
                IDownloadManager downloadManager = _downloadManagerFactory.CreatePatchDownloadManager(bundle, _dataAccessManager.GroupListInformationDAO.GetClientInformation());

                if (downloadManager == null)
                {
                    _log.Warn("CheckAndDownloadPatches", "Patch download is disabled for bundle " + bundle.Description + "!");
                    return false;
                }

                // The in-progress flag is tested only at the start, so within one call every
                // bundle with new patches starts its own download.
                if (downloadManager.CheckForNewFiles())
                {
                    _log.Info("CheckAndDownloadPatches", "Found new patches online.");
                    StartPatchDownloads(downloadManager);
                }
                else if (downloadManager.ErrorOccur)
                {
                    SetRetryScheduleTime();
                    return false;
                }

                // Reached for each bundle whose check ran without error, whether or not anything
                // new was found.
                _dataAccessManager.GroupListInformationDAO.LastSuccessfulConnection = DateTime.Now;
            }

            return true;
        }

        /// <summary>
        /// Same flow as CheckAndDownloadPatches without the service contract check.
        /// </summary>
        public bool CheckAndDownloadUpdates()
        {
            if (_dataAccessManager.GroupListInformationDAO.UpdateDownloadInProgress)
            {
                _log.Warn("CheckAndDownloadUpdates", "Check for updates ignored because download is currently in progress!");
                return false;
            }

            if (!_dataAccessManager.GroupListInformationDAO.GetClientInformation().Any())
            {
                _log.Info("CheckAndDownloadPatches", "Check for updates ignored because no updateAgent has ever connected yet!");
                return false;
            }

            foreach (BundleInformation bundle in _dataAccessManager.GroupListInformationDAO.GetGroupedBundleInformationList(_bundleManagerFactory.GetInstalledMainBundleInformation(), true))
            {
                IDownloadManager downloadManager = _downloadManagerFactory.CreateUpdateDownloadManager(bundle, _dataAccessManager.GroupListInformationDAO.GetClientInformation());

                if (downloadManager == null)
                {
                    _log.Warn("CheckAndDownloadUpdates", $"Update download is disabled for bundle {bundle}!");
                    return false;
                }

                // When ExplicitDownloadUpdate is false, && skips CheckForNewFiles, so no update is
                // looked for and only ErrorOccur decides between a retry and success.
                if (_dataAccessManager.ServerConfigurationDAO.DataObject.ExplicitDownloadUpdate &&
                    downloadManager.CheckForNewFiles())
                {
                    _log.Info("CheckAndDownloadPatches", "Found new updates online.");
                    StartUpdateDownloads(downloadManager);
                }
                else if (downloadManager.ErrorOccur)
                {
                    SetRetryScheduleTime();
                    return false;
                }

                _dataAccessManager.GroupListInformationDAO.LastSuccessfulConnection = DateTime.Now;
            }
            return true;
        }

        /// <summary>
        /// Only reports whether new patches exist; it starts no download, sets no retry and, unlike
        /// CheckAndDownloadPatches, skips disabled bundles instead of stopping. A failed check
        /// counts the same as nothing new.
        /// </summary>
        public bool CheckForPatchesOnline()
        {
            if (_dataAccessManager.GroupListInformationDAO.PatchDownloadInProgress)
            {
                _log.Warn("CheckForPatchesOnline", "Check for patches ignored because download is currently in progress!");
                return false;
            }

            foreach (BundleInformation bundle in _dataAccessManager.GroupListInformationDAO.GetGroupedBundleInformationList(_bundleManagerFactory.GetInstalledMainBundleInformation(), true))
            {
                IDownloadManager downloadManager = _downloadManagerFactory.CreatePatchDownloadManager(bundle, _dataAccessManager.GroupListInformationDAO.GetClientInformation());

                if (downloadManager == null)
                {
                    _log.Warn("CheckForPatchesOnline", "Patch download is disabled!");
                }
                else if (downloadManager.CheckForNewFiles())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false whenever ExplicitDownloadUpdate is off, since CheckForNewFiles is then
        /// never called.
        /// </summary>
        public bool CheckForUpdatesOnline()
        {
            if (_dataAccessManager.GroupListInformationDAO.UpdateDownloadInProgress)
            {
                _log.Warn("CheckForUpdatesOnline", "Check for updates ignored because download is currently in progress!");
                return false;
            }

            foreach (BundleInformation bundle in _dataAccessManager.GroupListInformationDAO.GetGroupedBundleInformationList(_bundleManagerFactory.GetInstalledMainBundleInformation(), true))
            {
                IDownloadManager downloadManager = _downloadManagerFactory.CreateUpdateDownloadManager(bundle, _dataAccessManager.GroupListInformationDAO.GetClientInformation());

                if (downloadManager == null)
                {
                    _log.Warn("CheckForUpdatesOnline", "Update download is disabled!");
                }
                else if (_dataAccessManager.ServerConfigurationDAO.DataObject.ExplicitDownloadUpdate && downloadManager.CheckForNewFiles())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null or empty input gives false; null entries and clients without a ServiceContract
        /// value are dropped before the dates are compared.
        /// </summary>
        private bool CheckIfDateIsCoveredByClientSmaDates(List<ClientInformation> clients, DateTime dateTime)
        {
            if (clients != null && clients.Count > 0)
            {
                List<DateTime> smaDateTimeList = clients.FindAll(client => client != null)
                                                        .ConvertAll(ci => ci.ServiceContract)
                                                        .FindAll(sma => sma.HasValue)
                                                        .Select(sma => (DateTime) sma)
                                                        .ToList();
                return CheckIfDateIsCoveredBySma(smaDateTimeList, dateTime);
            }

            return false;
        }

        private bool CheckIfDateIsCoveredBySma(List<DateTime> smaList, DateTime dateTime)
        {
            // The Count test comes first because Max throws on an empty list; a time equal to the
            // latest date still counts as covered.
            return smaList.Count != 0 && dateTime <= smaList.Max();
        }

        /// <summary>
        /// The callbacks are assigned before StartDownloadTask so reports from the start of the
        /// download reach this class; the closure carries downloadManager so the finish handler
        /// knows the bundle.
        /// </summary>
        private void StartUpdateDownloads(IDownloadManager downloadManager)
        {
            downloadManager.DownloadPercentage = UpdateProgressCallback;
            downloadManager.DownloadFinishedCallback = downloadedFiles => UpdateDownloadFinished(downloadManager, downloadedFiles);
            downloadManager.StartDownloadTask();
            _dataAccessManager.GroupListInformationDAO.UpdateDownloadInProgress = true;
            _dataAccessManager.GroupListInformationDAO.LastSuccessfulConnection = DateTime.Now;
        }

        private void StartPatchDownloads(IDownloadManager downloadManager)
        {
            downloadManager.DownloadPercentage = PatchProgressCallback;
            downloadManager.DownloadFinishedCallback = downloadedFiles => PatchDownloadFinished(downloadManager, downloadedFiles);
            downloadManager.StartDownloadTask();
            _dataAccessManager.GroupListInformationDAO.PatchDownloadInProgress = true;
            _dataAccessManager.GroupListInformationDAO.LastSuccessfulConnection = DateTime.Now;
        }

        /// <summary>
        /// Resets the progress counters first, so the in-progress flag is cleared even if a later
        /// step throws; exceptions are logged and not rethrown, since this runs as a callback of
        /// the download manager.
        /// </summary>
        private void PatchDownloadFinished(IDownloadManager downloadManager, List<IFileInfo> downloadedFiles)
        {
            try
            {
                _dataAccessManager.GroupListInformationDAO.PatchDownloadInProgress = false;
                _dataAccessManager.GroupListInformationDAO.NumberOfDownloadablePatchFiles = 0;
                _dataAccessManager.GroupListInformationDAO.PercentOfCurrentPatchFileDownload = 0;
                // -1 marks no current file; while downloading, PatchProgressCallback always stores
                // at least 1.
                _dataAccessManager.GroupListInformationDAO.CurrentPatchFile = -1;
                _log.Info("PatchDownloadFinished", $"Download of {downloadedFiles.Count} patches for {downloadManager.Configuration.BundleInformation.Description} {downloadManager.Configuration.BundleInformation.Version} finished.");

                // Corrupt files are removed before the file list is registered or announced.
                downloadManager.DeleteCorruptFiles();

                // Instant and Schedule publish the downloaded files right away; the upload manager
                // is reloaded so it serves the new list.
                if (_dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet ==
                    DownloadOption.Instant ||
                    _dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet ==
                    DownloadOption.Schedule)
                {
                    CreatePatchListInformation(downloadManager.Configuration.BundleInformation, downloadedFiles);
                    _uploadManagerService.LoadPatchListInformation(); //Zur sicherheit an ein paar stellen.
                }
                else
                {
                    // For any other option the files stay on disk and are only announced;
                    // WriteUpdateAndPatchListInformation publishes them later and clears this
                    // flag.
                    _dataAccessManager.ServerConfigurationDAO.DataObject.OnlinePatchesAvailable = true;
                    _dataAccessManager.ServerConfigurationDAO.Write();
                }

                _dataAccessManager.GroupListInformationDAO.LastSuccessfulDownload = DateTime.Now;
            }
            catch (Exception ex)
            {
                _log.Error("PatchDownloadFinished", $"Exception in PatchDownloadFinished! Message: {ex}");
            }
        }

        /// <summary>
        /// downloaded counts finished files, so the current one is downloaded + 1: percentage 40,
        /// downloaded 2, count 5 reports file 3 of 5 at 40 %.
        /// </summary>
        private void PatchProgressCallback(int percentage, int downloaded, int count)
        {
            _dataAccessManager.GroupListInformationDAO.NumberOfDownloadablePatchFiles = count;
            _dataAccessManager.GroupListInformationDAO.PercentOfCurrentPatchFileDownload = percentage;
            _dataAccessManager.GroupListInformationDAO.CurrentPatchFile = downloaded + 1;
        }

        private void UpdateProgressCallback(int percentage, int downloaded, int count)
        {
            _dataAccessManager.GroupListInformationDAO.NumberOfDownloadableUpdateFiles = count;
            _dataAccessManager.GroupListInformationDAO.PercentOfCurrentUpdateFileDownload = percentage;
            _dataAccessManager.GroupListInformationDAO.CurrentUpdateFile = downloaded + 1;
        }

        private void UpdateDownloadFinished(IDownloadManager downloadManager, List<IFileInfo> downloadedFiles)
        {
            try
            {
                // Mirrors PatchDownloadFinished for updates, with the same reset-first order and
                // the same branching on the download option.
                _dataAccessManager.GroupListInformationDAO.UpdateDownloadInProgress = false;
                _dataAccessManager.GroupListInformationDAO.NumberOfDownloadableUpdateFiles = 0;
                _dataAccessManager.GroupListInformationDAO.PercentOfCurrentUpdateFileDownload = 0;
                _dataAccessManager.GroupListInformationDAO.CurrentUpdateFile = -1;
#pragma warning disable S3457 // Format specifiers should be used correctly
                _log.Info("UpdateDownloadFinished", "Download of updates for " + downloadManager.Configuration.BundleInformation.Description + " " + downloadManager.Configuration.BundleInformation.Version + " finished.");
#pragma warning restore S3457 // Format specifiers should be used correctly

                downloadManager.DeleteCorruptFiles();

                if (_dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet ==
                    DownloadOption.Instant ||
                    _dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet ==
                    DownloadOption.Schedule)
                {
                    // true asks the bundle manager to delete folders that were already extracted;
                    // the manual path in WriteUpdateAndPatchListInformation passes false.
                    CreateUpdateListInformation(downloadManager.Configuration.BundleInformation, downloadedFiles, true);
                    _uploadManagerService.LoadUpdateListInformation(); //Zur sicherheit an ein paar stellen.
                }
                else
                {
                    _dataAccessManager.ServerConfigurationDAO.DataObject.OnlineUpdatesAvailable = true;
                    _dataAccessManager.ServerConfigurationDAO.Write();
                }

                _dataAccessManager.GroupListInformationDAO.LastSuccessfulDownload = DateTime.Now;
            }
            catch (Exception ex)
            {
                _log.Error("UpdateDownloadFinished", $"Exception in UpdateDownloadFinished! Message: {ex}");
            }
        }

        /// <summary>
        /// A marker file next to the executable sets the group restart flag once; the file is
        /// deleted after the flag is written so the next start does not repeat it.
        /// </summary>
        private void EvaluateGlobalRestart()
        {
            try
            {
#pragma warning disable S3358
#pragma warning disable S1604
                string restartFileFullPath = FileUtils.CombinePath(_fileSystem.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), RESTART_FILE);
#pragma warning restore S1604
#pragma warning restore S3358
                if (_fileSystem.File.Exists(restartFileFullPath))
                {
                    _dataAccessManager.GroupListInformationDAO.SetGroupRestart(true);
                    _dataAccessManager.GroupListInformationDAO.Write();
                    new FileHelper(_fileSystem).DeleteFile(restartFileFullPath);
                }
            }
            catch (Exception)
            {
                // Any exception in the try, including from the delete after the flag was written,
                // sets the flag to false and writes it again.
                _log.Error("EvaluateGlobalRestart", "Can't determine if restart option is necessary, setting it to false.");
                _dataAccessManager.GroupListInformationDAO.SetGroupRestart(false);
                _dataAccessManager.GroupListInformationDAO.Write();
            }
        }
        #endregion

        #region information
        /// <summary>
        /// Rebuilds the patch and update lists of every grouped bundle from the .zip files in its
        /// patch and update directories, reloading the upload manager after each. It then clears
        /// both availability flags and returns the result of writing the configuration. On an
        /// exception it returns false and the flags stay set.
        /// </summary>
        public bool WriteUpdateAndPatchListInformation()
        {
            try
            {
                List<BundleInformation> bundles = _dataAccessManager.GroupListInformationDAO.GetGroupedBundleInformationList(_bundleManagerFactory.GetInstalledMainBundleInformation(), false);

                foreach (BundleInformation bundle in bundles)
                {
                    IBundleManager bundleManager = _bundleManagerFactory.GetBundleManager(bundle);

                    // GetFiles with a pattern lists only the top level of the directory, so .zip
                    // files in subfolders are not included.
                    CreatePatchListInformation(bundle, bundleManager.GetPatchDirectoryInfo().GetFiles("*.zip").ToList());
                    _uploadManagerService.LoadPatchListInformation();

                    CreateUpdateListInformation(bundle, bundleManager.GetUpdateDirectoryInfo().GetFiles("*.zip").ToList(), false);
                    _uploadManagerService.LoadUpdateListInformation();
                }

                _dataAccessManager.ServerConfigurationDAO.DataObject.OnlineUpdatesAvailable = false;
                _dataAccessManager.ServerConfigurationDAO.DataObject.OnlinePatchesAvailable = false;
                return _dataAccessManager.ServerConfigurationDAO.Write();
            }
            catch (Exception ex)
            {
                _log.Error("WriteUpdateAndPatchListInformation", $"Failed to update patch/updateListInformation! Message: {ex}");
            }
            return false;
        }

        private void CreateUpdateListInformation(BundleInformation bundleInformation, List<IFileInfo> downloadedFiles, bool deleteAlreadyExtractedFolders)
        {
            // A null bundle is ignored without a log entry; CreatePatchListInformation does the
            // same.
            if (bundleInformation != null)
            {
                IBundleManager bundleManager = _bundleManagerFactory.GetBundleManager(bundleInformation.Bundle, false);
                _log.Info("CreateUpdateListInformation", "Creating updateListInformation for " + bundleInformation.Description + "...");
                UpdateListInformation updateListInformation = bundleManager.GetUpdateListInformationFromFiles(downloadedFiles, deleteAlreadyExtractedFolders);
                _dataAccessManager.UpdateListInformationDAO.AddUpdateListInformationForBundle(bundleInformation.Bundle, updateListInformation);
            }
        }

        private void CreatePatchListInformation(BundleInformation bundleInformation, List<IFileInfo> downloadedFiles)
        {
            if (bundleInformation != null)
            {
                _log.Info("CreateUpdateListInformation", "Creating patchListInformation for " + bundleInformation.Description + "...");
                _dataAccessManager.PatchListInformationDAO.AddToPatchListInformation(bundleInformation, downloadedFiles);
            }
        }
        #endregion
    }
}
