/*
 * Maintains the server's list of patch entries, one per bundle, and turns them into patch answers
 * for each client group. GetGroupPatchInformation starts from a default built from the client's
 * group. It replaces that default only when the bundle has an entry with checksums. A non-default
 * group gets its own times, while the default group gets minimum dates and may be given a fresh
 * Guid that is written back onto the group. AddToPatchListInformation and
 * RemovePatchListInformation change the shared in-memory list and call Write under one lock, so
 * those two never interleave their edits.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Manager;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.Serializer;
using Lanratra.AutoUpdate.UpdateServer.Environment;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public class PatchListInformationDAO : BaseDAO<PatchListInformation>, IPatchListInformationDAO
    {
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(PatchListInformationDAO));
        private readonly IFileSystem _fileSystem;
        private readonly IUpdateServerEnvironment _updateServerEnvironment;
        /// <summary>
        /// Held by both mutating methods around the list change and the Write call; the lookup in
        /// GetGroupPatchInformation does not take it.
        /// </summary>
        private readonly object _writePatchInformationLock = new object();

        public PatchListInformationDAO(IFileSystem fileSystem, IUpdateServerEnvironment updateServerEnvironment, string fileName)
            : base(new PatchListInformationSerializer(fileSystem, fileName))
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _updateServerEnvironment =
                updateServerEnvironment ?? throw new ArgumentNullException(nameof(updateServerEnvironment));
        }

        /// <summary>
        /// Builds the patch answer for one client group and bundle. delay scales the group's
        /// UpdateAndPatchDelayMinutes for the download time: with a delay of 3 and 10 delay
        /// minutes, the download time is the group's DownloadTime plus 30 minutes.
        /// bundleInformation must not be null, because the default answer reads its Bundle. A null
        /// group, a missing entry or an entry with no checksums all return the default unchanged.
        /// </summary>
        public PatchInformation GetGroupPatchInformation(GroupInformation clientGroup, int delay, bool readyStateInDefaultGroup, BundleInformation bundleInformation)
        {
            // try to find the patch information
            PatchInformation patchInformation = this.DataObject.PatchList.FirstOrDefault(u => u.Bundle == bundleInformation.Bundle);
            // The lookup takes the first entry whose Bundle matches; the log only records that one
            // exists, and the decision comes below.
            if (patchInformation != null)
            {
                _log.Debug(
                    nameof(GetGroupPatchInformation),
                    $"Found patchInformation for bundle {bundleInformation.Description} for client group {clientGroup?.GroupName}! ReadyStateInDefaultGroup: {readyStateInDefaultGroup}");
            }

            // get default patch including default guid, udateDate and download date
            var patch = GetDefaultPatchInformation(clientGroup, bundleInformation);

            // check if there is a patch specified for this group,
            // the client information or patch information is not null.
            if (clientGroup != null
                && patchInformation != null
                && patchInformation.Md5sum != null
                && patchInformation.Md5sum.Any())
            {
                // isDefaultGroup
                if (!clientGroup.GroupName.Equals(GroupListInformationDAO.DEFAULT_GROUP_NAME))
                {
                    // fill PatchInformation with values provided by groupInformation
                    patch = new PatchInformation
                    {
                        Bundle = bundleInformation.Bundle,
                        Md5sum = patchInformation.Md5sum,
                        PatchDateTime = clientGroup.PatchTime,
                        DownloadDateTime = clientGroup.DownloadTime.Add(new TimeSpan(0, clientGroup.UpdateAndPatchDelayMinutes * delay, 0)),
                        Path = patchInformation.Path,
                        NoDownload = clientGroup.NoDownload,
                        NoPatchOrUpdate = clientGroup.NoUpdateOrPatch,
                        ExplicitTriggered = clientGroup.ExplicitTriggered,
                        Guid = clientGroup.Guid,
                    };
                }
                else
                {
                    // is defaultGroup, values which are not supported by groupInformation are set manually.
                    patch = new PatchInformation
                    {
                        Bundle = bundleInformation.Bundle,
                        Md5sum = patchInformation.Md5sum,
                        PatchDateTime = DateTime.MinValue, // min value overwrites patchDate or updateDate
                        DownloadDateTime = DateTime.MinValue, // min value overwrites patchDate or updateDate
                        Path = patchInformation.Path,
                        NoDownload = false,
                        NoPatchOrUpdate = true
                    };

                    // in case of group has been put back to danger zone (switched from ready state to is downloading state), set ExplicitTriggered.
                    if (readyStateInDefaultGroup)
                    {
                        // A ready default group sent back to downloading gets a new Guid, and the
                        // group object passed in is changed to carry it, so later calls without
                        // the ready flag hand out this same Guid from the group.
                        patch.Guid = Guid.NewGuid();
                        clientGroup.Guid = patch.Guid;
                        patch.ExplicitTriggered = true;
                    }
                    else
                    {
                        // Without the ready flag the default group keeps its existing Guid and is
                        // not marked as explicitly triggered.
                        patch.ExplicitTriggered = false;
                        patch.Guid = clientGroup.Guid;
                    }

                    return patch;
                }
            }

            // Holds either the group-specific answer for a non-default group or the default from
            // GetDefaultPatchInformation when no usable entry exists.
            return patch;
        }

        /// <summary>
        /// Fallback with no checksums and an empty path. With a null group both dates are
        /// DateTime.MaxValue, the flags are false and the Guid is Guid.Empty; otherwise the group's
        /// own times and flags are copied as given.
        /// </summary>
        private PatchInformation GetDefaultPatchInformation(GroupInformation clientGroup, BundleInformation bundleInformation)
        {
            return new PatchInformation
            {
                Bundle = bundleInformation.Bundle,
                Md5sum = new string[0],
                Path = string.Empty,
                PatchDateTime = clientGroup?.PatchTime ?? DateTime.MaxValue,
                DownloadDateTime = clientGroup?.DownloadTime ?? DateTime.MaxValue,
                NoDownload = clientGroup?.NoDownload ?? false,
                NoPatchOrUpdate = clientGroup?.NoUpdateOrPatch ?? false,
                ExplicitTriggered = clientGroup?.ExplicitTriggered ?? false,
                Guid = clientGroup?.Guid ?? Guid.Empty,
            };
        }

        /// <summary>
        /// Removes each given entry with List.Remove, which drops the first equal element and
        /// ignores entries that are not present, then writes the list.
        /// </summary>
        public void RemovePatchListInformation(PatchListInformation patchListInformationToRemove)
        {
            lock (this._writePatchInformationLock)
            {
                patchListInformationToRemove.PatchList.ForEach(p => this.DataObject.PatchList.Remove(p));
                this.Write();
            }

            _log.Info(
                nameof(RemovePatchListInformation),
                $"Removed {patchListInformationToRemove.PatchList.Count} entities from patch list.");
        }

        /// <summary>
        /// Records patch files for a bundle, using the bundle's folder under the server's patch
        /// directory, named by Bundle.ToString().
        /// </summary>
        public void AddToPatchListInformation(BundleInformation bundleInformation, List<IFileInfo> newPatchFileInfos)
        {
            lock (this._writePatchInformationLock)
            {
                IDirectoryInfo patchDirectory = this._fileSystem.DirectoryInfo.New(
                    this._fileSystem.Path.Combine(
                        this._updateServerEnvironment.PatchDirectory,
                        bundleInformation.Bundle.ToString()));

                // Nothing is added if the folder is missing or no files were passed, but Write
                // below still runs.
                if (patchDirectory.Exists && newPatchFileInfos.Any())
                {
                    PatchInformation patchInfo = this.DataObject.PatchList.FirstOrDefault(b => b.Bundle == bundleInformation.Bundle);
                    // A bundle seen for the first time gets a new entry pointing at the folder,
                    // with a default PatchDateTime. It is added to the list before its files are
                    // filed under it.
                    if (patchInfo == null)
                    {
                        patchInfo = new PatchInformation
                        {
                            Bundle = bundleInformation.Bundle,
                            Path = patchDirectory.FullName,
                            PatchDateTime = default(DateTime)
                        };

                        this.DataObject.PatchList.Add(patchInfo);
                    }

                    // The PatchManager is given only this bundle and fills patchInfo in place for
                    // each file.
                    PatchManager patchManager = new PatchManager(
                        this._fileSystem,
                        this._updateServerEnvironment,
                        new List<BundleInformation> { bundleInformation });
                    // Files that no longer exist at their path are skipped; the log below still
                    // counts every file passed in.
                    foreach (var patchFileInfo in newPatchFileInfos)
                    {
                        // skip files, which are already moved including their md5 files
                        if (patchFileInfo.Exists)
                        {
                            patchManager.AddFileToPatchInformation(patchInfo, patchFileInfo);
                        }
                    }
                }

                this.Write();
            }

            _log.Info(
                nameof(AddToPatchListInformation),
                $"Added patch information for bundle {bundleInformation.Description}. Added {newPatchFileInfos.Count} patches.");
        }
    }
}
