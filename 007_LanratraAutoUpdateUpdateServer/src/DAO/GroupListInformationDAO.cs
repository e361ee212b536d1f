/*
 * Keeps the server's client groups in memory, loads and saves them through a GroupSerializer, and
 * places each client that checks in by its IP address. Every read or change of the groups runs
 * under one lock. Changes are saved by asking a delayed timer to call Write rather than by writing
 * at once. A client found in no group is appended to the group named DEFAULT_GROUP_NAME. Removing
 * a group moves its clients back there, and adding a group takes its clients out of it.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Enums;
using Lanratra.AutoUpdate.Base.Helper;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.Serializer;
using SolneDor.Base;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public class GroupListInformationDAO : BaseDAO<GroupListInformation>, IGroupListInformationDAO
    {
        /// <summary>
        /// Group names are compared with exact, case-sensitive string equality. Clients not found
        /// in any other group are added to this group, and IsClientRestartNecessary always returns
        /// false for it.
        /// </summary>
        public const string DEFAULT_GROUP_NAME = "default";

        /// <summary>
        /// The timer action calls this class's Write, so a delayed save takes the same lock as
        /// every other change.
        /// </summary>
        public GroupListInformationDAO(IFileSystem fileSystem, string fileName) : base(new GroupSerializer(fileSystem, fileName))
        {
            // Coalesces frequent changes into one file write, 5 s after the last change and at most
            // 10 s after the first.
            _delayedWriteGroupInformation = new DelayedExecutionWithTimer(() => Write(), 5000, 10000);
        }

        /// <summary>
        /// Only the delayed writer is disposed here; the serializer is not touched.
        /// </summary>
        public override void Dispose()
        {
            _delayedWriteGroupInformation.Dispose();
        }


        // Getter / Setter Section
        #region GetterSetter

        public DateTime LastSuccessfulDownload { get; set; }
        public DateTime LastSuccessfulConnection { get; set; }
        public int NumberOfDownloadableUpdateFiles { get; set; }
        public int NumberOfDownloadablePatchFiles { get; set; }
        public int PercentOfCurrentPatchFileDownload { get; set; }
        public int PercentOfCurrentUpdateFileDownload { get; set; }
        public int CurrentPatchFile { get; set; }
        public int CurrentUpdateFile { get; set; }
        public bool PatchDownloadInProgress { get; set; }
        public bool UpdateDownloadInProgress { get; set; }

        #endregion


        // Public Section
        #region Public

        public List<BundleInformation> GetGroupedBundleInformationList(BundleInformation mainBundleInformation,
            bool ignoreVersion)
        {
            // Clients of all groups are flattened under the lock and handed to
            // BundleGroupingHelper, but the grouping itself runs after the lock is released. If no
            // group holds any client, an empty list is returned without building the helper.
            BundleGroupingHelper bundleGroupingHelper;
            lock (_groupsLock)
            {
                var clientInformations = DataObject.GroupList
                    .SelectMany(g => g.ClientInformations)
                    .ToList();
                if (!clientInformations.Any())
                    return new List<BundleInformation>();

                bundleGroupingHelper =
                    new BundleGroupingHelper(mainBundleInformation, clientInformations, ignoreVersion);
            }

            return bundleGroupingHelper.GetGroupedBundles();
        }

        /// <summary>
        /// If data is already loaded, the current state is written first, so changes still waiting
        /// on the delayed timer are saved before the file is read back. CheckGroups runs whether or
        /// not the read succeeded, and it takes the lock itself.
        /// </summary>
        public override bool Read()
        {
            bool success;
            lock (_groupsLock)
            {
                if (DataObject != null)
                    Serializer.Write();
                success = Serializer.Read();
            }

            CheckGroups();
            return success;
        }

        /// <summary>
        /// Serializing under the lock stops other methods from changing the groups in the middle of
        /// a write. The delayed timer also calls this method.
        /// </summary>
        public override bool Write()
        {
            bool success;
            lock (_groupsLock)
            {
                success = Serializer.Write();
            }
            return success;
        }

        private void CheckGroups()
        {
            _log.Info(nameof(CheckGroups), $"Checking group file for inconsistency.");
            bool write = false;

            lock (_groupsLock)
            {
                foreach (var Group in DataObject.GroupList.Where(group => group.ClientInformations.Any(c => string.IsNullOrWhiteSpace(c.IPAdress))))
                {
                    write = true;
                    _log.Info(nameof(CheckGroups),
                        $"Found invalid entries in the group '{Group.GroupName}', they will be removed from it.");
                    Group.ClientInformations.RemoveAll(c => string.IsNullOrWhiteSpace(c.IPAdress));
                }
            }

            if (write)
                _delayedWriteGroupInformation.RequestExecution();
        }

        /// <summary>
        /// The lock covers only fetching the reference. Whatever the caller does with the returned
        /// object afterwards happens outside it.
        /// </summary>
        public GroupListInformation GetAllGroups()
        {
            lock (_groupsLock)
            {
                return DataObject;
            }
        }

        public bool GroupExists(string groupName)
        {
            bool exists = false;

            lock (_groupsLock)
            {
                if (DataObject.GroupList.Any(currentGroup => currentGroup.GroupName.Equals(groupName)))
                {
                    exists = true;
                }
            }

            return exists;
        }

        /// <summary>
        /// The group is replaced by removing it and then adding it again. RemoveGroup moves the old
        /// group's clients into the default group. AddGroup then appends the new group at the end
        /// and takes its clients back out of the default group. Example: old A has IPs x and y, and
        /// new A has y and z; afterwards A holds y and z, and the default group has gained x.
        /// Exceptions are logged, and the method returns false without requesting a save.
        /// </summary>
        public bool AddOrUpdateGroup(GroupInformation updatedOrNewGroup)
        {
            bool success = false;

            lock (_groupsLock)
            {
                try
                {
                    RemoveGroup(updatedOrNewGroup.GroupName);
                    AddGroup(updatedOrNewGroup);
                    success = true;
                }
                catch (Exception exception)
                {
                    _log.Error(nameof(AddOrUpdateGroup),
                        $"Updating group information failed. Message: {exception.Message}");
                }
            }

            if (success)
                _delayedWriteGroupInformation.RequestExecution();

            return success;
        }

        /// <summary>
        /// A null client or a blank IP returns null with delay 0 and changes nothing. Otherwise a
        /// save is always requested. The result is null for a client not yet in any group, and also
        /// when registration threw.
        /// </summary>
        public GroupInformation GetGroup(ClientInformation newClientInformation, out int delay)
        {
            delay = 0;
            if (string.IsNullOrWhiteSpace(newClientInformation?.IPAdress))
                return null;

            GroupInformation group;
            lock (_groupsLock)
            {
                group = RegisterClientAndGetGroup(newClientInformation, ref delay);
            }

            _delayedWriteGroupInformation.RequestExecution();

            return group;
        }

        /// <summary>
        /// The caller holds _groupsLock. delay counts the entries ahead of the client in its own
        /// group and is reset to 0 after each group without a match. Example: with groups [a,b] and
        /// [c,d,e] and client e, delay reaches 2 in the first group and is reset, then counts c and
        /// d, giving 2. If nothing matches, delay ends at 0.
        /// </summary>
        private GroupInformation RegisterClientAndGetGroup(ClientInformation newClientInformation, ref int delay)
        {
            GroupInformation group = null;
            try
            {
                bool clientFound = false;
                newClientInformation.LastSeen = DateTime.Now;
                foreach (GroupInformation clientGroup in DataObject.GroupList)
                {
                    for (int i = 0; i < clientGroup.ClientInformations.Count; i++)
                    {
                        ClientInformation clientInformation = clientGroup.ClientInformations[i];

                        // A stored entry with a null IP makes this comparison throw. The catch
                        // below logs the exception, and the method returns null.
                        if (clientInformation.IPAdress.Equals(newClientInformation.IPAdress))
                        {
                            // Inserting at index i puts the new entry in the slot the old entry
                            // held, so the client's position in its group does not change.
                            clientGroup.ClientInformations.Insert(i, newClientInformation);
                            clientGroup.ClientInformations.Remove(clientInformation);
                            clientFound = true;
                            break;
                        }

                        delay++;
                    }

                    if (clientFound)
                    {
                        group = clientGroup;
                        break;
                    }

                    delay = 0;
                }

                if (!clientFound)
                {
                    // The break limits the addition to the first default group. If no default
                    // group exists, the new client is not stored anywhere.
                    foreach (GroupInformation defaultGroup in DataObject.GroupList
                                 .Where(g => g.GroupName.Equals(DEFAULT_GROUP_NAME)))
                    {
                        defaultGroup.ClientInformations.Add(newClientInformation);
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error(nameof(GetGroup), $"Updating the client information failed. {exception}");
            }

            return group;
        }

        /// <summary>
        /// Returns true only when a default group exists and each of its clients is
        /// ReadyForMaintenance or Unknown. An empty default group gives true, and any exception
        /// gives false.
        /// </summary>
        public bool CheckReadyStatusInDefaultGroup()
        {
            try
            {
                GroupInformation defaultGroup;
                List<ClientInformation> defaultClients;
                lock (_groupsLock)
                {
                    defaultGroup = DataObject.GroupList.FirstOrDefault(x => x.GroupName.Equals(DEFAULT_GROUP_NAME));
                    defaultClients = defaultGroup?.ClientInformations.ToList();
                }

                if (defaultGroup == null)
                    return false;

                // Takes a separate snapshot under the lock; the default group's clients are
                // enumerated from the copy taken under the lock above.
                List<ClientInformation> allClientInformation = GetClientInformation();

                foreach (ClientInformation client in defaultClients)
                {
                    // Find returns the first entry with this IP across all groups in list order.
                    // If an earlier group holds the same IP, that group's entry decides the state
                    // that is checked.
                    if (allClientInformation.Exists(c => c.IPAdress == client.IPAdress))
                    {
                        ClientInformation clientInAllClientInformation =
                            allClientInformation.Find(c => c.IPAdress == client.IPAdress);

                        if (clientInAllClientInformation != null)
                        {
                            if (clientInAllClientInformation.CurrentStateOfClient ==
                                CurrentClientState.ReadyForMaintenance ||
                                clientInAllClientInformation.CurrentStateOfClient == CurrentClientState.Unknown)
                            {
                                continue;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first group containing the client's IP decides the result. The default group, an
        /// unknown IP and a group whose Restart is false all give false.
        /// </summary>
        public bool IsClientRestartNecessary(ClientInformation clientInformation)
        {
            GroupInformation group;
            lock (_groupsLock)
            {
                group = DataObject.GroupList.FirstOrDefault(g =>
                    g.ClientInformations.Exists(c => c.IPAdress == clientInformation.IPAdress));
            }

            return group != null && !group.GroupName.Equals(DEFAULT_GROUP_NAME) && group.Restart;
        }

        /// <summary>
        /// Sets the flag on every group, including the default one, and requests no delayed write.
        /// </summary>
        public void SetGroupRestart(bool restart)
        {
            lock (_groupsLock)
            {
                foreach (var group in DataObject.GroupList)
                {
                    group.Restart = restart;
                }
            }
        }

        /// <summary>
        /// Flattens all groups, in list order, into a new list that callers can iterate without
        /// holding the lock. An IP present in two groups appears twice.
        /// </summary>
        public List<ClientInformation> GetClientInformation()
        {
            List<ClientInformation> allClientInformations;

            lock (_groupsLock)
            {
                allClientInformations = DataObject.GroupList.SelectMany(c => c.ClientInformations).ToList();
            }

            return allClientInformations;
        }

        /// <summary>
        /// Removes every entry whose IP appears in clientsToDelete from every group, including the
        /// default one. A save is requested only on success.
        /// </summary>
        public bool DeleteFollowingClients(List<string> clientsToDelete)
        {
            bool success = false;

            lock (_groupsLock)
            {
                try
                {
                    DataObject.GroupList.ForEach(g =>
                        g.ClientInformations.RemoveAll(c => clientsToDelete.Contains(c.IPAdress)));

                    success = true;
                }
                catch (Exception exception)
                {
                    _log.Error(nameof(DeleteFollowingClients), $"Updating group information failed. {exception}");
                }
            }

            if (success)
                _delayedWriteGroupInformation.RequestExecution();

            return success;
        }

        /// <summary>
        /// Clients of the deleted group move to the default group. A name with no match still
        /// returns true and requests a save. Passing the default group's own name removes that
        /// group together with its clients.
        /// </summary>
        public bool DeleteGroup(string groupName)
        {
            bool success = false;

            lock (_groupsLock)
            {
                try
                {
                    RemoveGroup(groupName);
                    success = true;
                }
                catch (Exception exception)
                {
                    _log.Error(nameof(DeleteGroup), $"Deleting group {groupName} failed. {exception}");
                }
            }

            if (success)
                _delayedWriteGroupInformation.RequestExecution();

            return success;
        }

        /// <summary>
        /// Returns false when no group has exactly oldName. If the default group is renamed away
        /// from DEFAULT_GROUP_NAME, the default-group lookups in this class find no match.
        /// </summary>
        public bool RenameGroup(string oldName, string newName)
        {
            bool success = false;

            lock (_groupsLock)
            {
                var group = DataObject.GroupList.FirstOrDefault(g => g.GroupName.Equals(oldName));
                if (group != null)
                {
                    group.GroupName = newName;
                    success = true;
                }
            }

            if (success)
                _delayedWriteGroupInformation.RequestExecution();

            return success;
        }


        #endregion


        // Private Section
        #region Private

        private void AddGroup(GroupInformation updatedOrNewGroup)
        {
            // The caller holds _groupsLock. When AddOrUpdateGroup replaces the default group
            // itself, the old default group is already gone at this lookup. Its former clients are
            // then dropped, and the new group is stored as given.
            var defaultGroup = DataObject.GroupList.FirstOrDefault(x => x.GroupName.Equals(DEFAULT_GROUP_NAME));

            // adds or updates the group in the list
            DataObject.GroupList.Add(updatedOrNewGroup);

            // remove all updated clients from the default group
            if (defaultGroup != null)
            {
                defaultGroup.ClientInformations.RemoveAll(x =>
                    updatedOrNewGroup.ClientInformations.Exists(c => c.IPAdress == x.IPAdress));
            }
        }

        /// <summary>
        /// The caller holds _groupsLock. Only the first group with this name is removed. Its
        /// clients are appended to the default group, or dropped if there is no default group. An
        /// unknown name changes nothing.
        /// </summary>
        private void RemoveGroup(string groupName)
        {
            // remove all clients of the group and add them to the default group
            var group = DataObject.GroupList.FirstOrDefault(x => x.GroupName.Equals(groupName));
            var defaultGroup = DataObject.GroupList.FirstOrDefault(x => x.GroupName.Equals(DEFAULT_GROUP_NAME));
            if (group != null)
            {
                defaultGroup?.ClientInformations.AddRange(group.ClientInformations);
                DataObject.GroupList.Remove(group);
            }
        }

        #endregion

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(GroupListInformationDAO));

        /// <summary>
        /// Guards DataObject and every group and client list reached through it. Each public method
        /// that touches them takes this lock, and the private helpers expect it to be held already.
        /// </summary>
        private readonly object _groupsLock = new object();

        /// <summary>
        /// Methods that change groups or clients request a write after leaving the lock, except
        /// SetGroupRestart.
        /// </summary>
        private readonly IDelayedExecution _delayedWriteGroupInformation;
    }
}
