/*
 * Keeps the server's list of update entries, keyed by bundle and product, and turns them into
 * update answers for each client group. GetGroupUpdateInformation looks up the entry under the
 * write lock and starts from a default built from the client's group. When the entry has a version
 * and checksums, it hands it to GetUpdateInformation, which applies either the group's own
 * schedule or the default group's fixed values. AddUpdateListInformationForBundle replaces
 * matching entries and RemoveUpdateListInformation deletes them; both edit the shared list and
 * call Write inside the same lock.
 */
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
    public class UpdateListInformationDAO : BaseDAO<UpdateListInformation>, IUpdateListInformationDAO
    {
        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(UpdateListInformationDAO));
        /// <summary>
        /// Guards the update list, both for the lookup in GetGroupUpdateInformation and for the two
        /// methods that change and write it.
        /// </summary>
        private readonly object _writeUpdateInformationLock = new object();

        public UpdateListInformationDAO(IFileSystem fileSystem, string fileName)
            : base(new UpdateListInformationSerializer(fileSystem, fileName))
        {
        }

        /// <summary>
        /// An entry counts only if it matches both bundle and product, has a non-blank Version and
        /// has at least one checksum. Otherwise the default is returned, with Available false and
        /// an empty version. bundleInformation and productInformation must be non-null for the
        /// default to be built.
        /// </summary>
        public UpdateInformation GetGroupUpdateInformation(
            GroupInformation clientGroup,
            int delay,
            bool readyStateInDefaultGroup,
            BundleInformation bundleInformation,
            ProductInformation productInformation)
        {
            // try to find the update information, under the lock its writers hold
            UpdateInformation updateInformation;
            lock (this._writeUpdateInformationLock)
            {
                // Only the first matching entry is used; AddUpdateListInformationForBundle removes
                // stored entries for a pair before adding new ones.
                updateInformation = this.DataObject.UpdateList.FirstOrDefault(u => u.Bundle == bundleInformation?.Bundle && u.Product == productInformation?.Product);
            }
            if (updateInformation != null)
            {
                _log.Debug(nameof(GetGroupUpdateInformation),
                    $"Found updateInformation for bundle {bundleInformation.Description} and product {productInformation.Description} with version {updateInformation.Version} for client group {clientGroup?.GroupName}! ReadyStateInDefaultGroup: {readyStateInDefaultGroup}");
            } 

            // get default update including default guid, udateDate and download date
            var update = GetDefaultUpdateInformation(clientGroup, bundleInformation, productInformation);

            // check if there is a update specified for this group, 
            // the client information or updateinformation is not null and the version number of the update is valid.
            if (clientGroup != null
                && updateInformation != null
                && !string.IsNullOrWhiteSpace(updateInformation.Version)
                && updateInformation.Md5sum != null
                && updateInformation.Md5sum.Any())
            {
                update = this.GetUpdateInformation(clientGroup, delay, readyStateInDefaultGroup, updateInformation);
            }

            return update;
        }

        /// <summary>
        /// Replaces stored entries by bundle and product pair. The whole list is rejected when it
        /// is null or when any entry has a null or empty version, so one bad entry stops all of it.
        /// For example, with stored (B1, P1, 1.0) and (B1, P2, 1.0), adding (B1, P1, 2.0) leaves
        /// (B1, P2, 1.0) and (B1, P1, 2.0). The bundle argument is used only in the log message.
        /// </summary>
        public void AddUpdateListInformationForBundle(Bundle bundle, UpdateListInformation updateListInformation)
        {
            // do not save if new version without valid version number
            if (updateListInformation?.UpdateList == null
                || updateListInformation.UpdateList.Any(u => string.IsNullOrEmpty(u.Version)))
            {
                _log.Warn(
                    nameof(AddUpdateListInformationForBundle),
                    "Update with empty or wrong version information is not added to updateList!");
                return;
            }

            lock (this._writeUpdateInformationLock)
            {
                // Removal comes first so that an incoming entry never sits beside an older stored
                // entry for the same pair.
                updateListInformation.UpdateList.ForEach(u => this.DataObject.UpdateList.RemoveAll(d => u.Bundle == d.Bundle && u.Product == d.Product));
                this.DataObject.UpdateList.AddRange(updateListInformation.UpdateList);
                this.Write();
            }

            _log.Info(
                nameof(AddUpdateListInformationForBundle),
                $"Added update information for bundle {bundle}. Added {updateListInformation?.UpdateList?.Count} entities.");
        }

        /// <summary>
        /// Each given entry is removed with List.Remove, which drops the first equal element and
        /// ignores entries that are not present; Write runs even if none was found.
        /// </summary>
        public void RemoveUpdateListInformation(UpdateListInformation updateListInformationToRemove)
        {
            lock (this._writeUpdateInformationLock)
            {
                updateListInformationToRemove.UpdateList.ForEach(p => this.DataObject.UpdateList.Remove(p));
                this.Write();
            }

            _log.Info(
                nameof(RemoveUpdateListInformation),
                $"Removed {updateListInformationToRemove.UpdateList.Count} entities from update list.");
        }

        /// <summary>
        /// Fallback marked as not available, with no version, checksums or path. A null group gives
        /// DateTime.MaxValue for both dates, false flags and Guid.Empty.
        /// </summary>
        private UpdateInformation GetDefaultUpdateInformation(
            GroupInformation clientGroup,
            BundleInformation bundleInformation,
            ProductInformation productInformation)
        {
            return new UpdateInformation
            {
                Bundle = bundleInformation.Bundle,
                Product = productInformation.Product,
                Available = false,
                Md5sum = new string[0],
                Path = string.Empty,
                Version = string.Empty,
                UpdateDateTime = clientGroup?.UpdateTime ?? DateTime.MaxValue,
                DownloadDateTime = clientGroup?.DownloadTime ?? DateTime.MaxValue,
                NoDownload = clientGroup?.NoDownload ?? false,
                NoPatchOrUpdate = clientGroup?.NoUpdateOrPatch ?? false,
                ExplicitTriggered = clientGroup?.ExplicitTriggered ?? false,
                Guid = clientGroup?.Guid ?? Guid.Empty,
            };
        }

        /// <summary>
        /// Expects a non-null group and an entry already checked by the caller. Both branches mark
        /// the update as available and copy its version, path and checksums; only the timing, flags
        /// and Guid depend on the group. For a non-default group the download time is pushed back
        /// by UpdateAndPatchDelayMinutes times delay, so 15 minutes with a delay of 2 adds 30
        /// minutes.
        /// </summary>
        private UpdateInformation GetUpdateInformation(
            GroupInformation clientGroup,
            int delay,
            bool readyStateInDefaultGroup,
            UpdateInformation updateInformation)
        {
            UpdateInformation update;

            // isDefaultGroup
            if (!clientGroup.GroupName.Equals(GroupListInformationDAO.DEFAULT_GROUP_NAME))
            {
                // fill UpdateInformation with values provided by groupInformation
                update = new UpdateInformation()
                {
                    Bundle = updateInformation.Bundle,
                    Product = updateInformation.Product,
                    Available = true,
                    Md5sum = updateInformation.Md5sum,
                    Path = updateInformation.Path,
                    Version = updateInformation.Version,
                    UpdateDateTime = clientGroup.UpdateTime,
                    DownloadDateTime = clientGroup.DownloadTime.Add(new TimeSpan(0, clientGroup.UpdateAndPatchDelayMinutes * delay, 0)),
                    NoDownload = clientGroup.NoDownload,
                    NoPatchOrUpdate = clientGroup.NoUpdateOrPatch,
                    ExplicitTriggered = clientGroup.ExplicitTriggered,
                    Guid = clientGroup.Guid,
                };
            }
            else
            {
                // is defaultGroup, values which are not supported by groupInformation are set manually.
                update = new UpdateInformation
                {
                    Bundle = updateInformation.Bundle,
                    Product = updateInformation.Product,
                    Available = true,
                    Md5sum = updateInformation.Md5sum,
                    Path = updateInformation.Path,
                    Version = updateInformation.Version,
                    UpdateDateTime = DateTime.MinValue, // min value overwrites patchDate or updateDate
                    DownloadDateTime = DateTime.MinValue, // min value overwrites patchDate or updateDate
                    NoDownload = false,
                    NoPatchOrUpdate = true
                };

                // in case of group has been put back to danger zone (changed from ready state to is downloading state), set ExplicitTriggered.
                if (readyStateInDefaultGroup)
                {
                    // The new Guid is also stored on the group object passed in, so later calls
                    // without the ready flag give out the same Guid from the group.
                    update.Guid = Guid.NewGuid();
                    clientGroup.Guid = update.Guid;
                    update.ExplicitTriggered = true;
                }
                else
                {
                    // Otherwise the default group keeps its current Guid and is not marked as
                    // explicitly triggered.
                    update.ExplicitTriggered = false;
                    update.Guid = clientGroup.Guid;
                }
            }

            return update;
        }
    }
}
