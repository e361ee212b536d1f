/*
 * Contract implemented by GroupListInformationDAO. It covers download status properties, group
 * lookup and editing, client registration and deletion, and grouping of bundles by client data.
 * Through delay, GetGroup reports the client's index within its group, as the implementation
 * computes it.
 */
using Lanratra.AutoUpdate.Base.DAO;
using Lanratra.AutoUpdate.Base.Serializable;
using System;
using System.Collections.Generic;

namespace Lanratra.AutoUpdate.UpdateServer.DAO
{
    public interface IGroupListInformationDAO : IDAO<GroupListInformation>
    {
        DateTime LastSuccessfulDownload { get; set; }
        DateTime LastSuccessfulConnection { get; set; }
        int NumberOfDownloadableUpdateFiles { get; set; }
        int NumberOfDownloadablePatchFiles { get; set; }
        int PercentOfCurrentPatchFileDownload { get; set; }
        int PercentOfCurrentUpdateFileDownload { get; set; }
        int CurrentPatchFile { get; set; }
        int CurrentUpdateFile { get; set; }
        bool PatchDownloadInProgress { get; set; }
        bool UpdateDownloadInProgress { get; set; }
        GroupListInformation GetAllGroups();
        bool GroupExists(string groupName);
        bool AddOrUpdateGroup(GroupInformation updatedOrNewGroup);
        /// <summary>
        /// Returns null for a blank IP or for a client not yet placed in a group, so callers must
        /// check the result before using it.
        /// </summary>
        GroupInformation GetGroup(ClientInformation newClientInformation, out int delay);
        bool CheckReadyStatusInDefaultGroup();
        bool IsClientRestartNecessary(ClientInformation clientInformation);
        void SetGroupRestart(bool restart);
        List<ClientInformation> GetClientInformation();
        bool DeleteFollowingClients(List<string> clientsToDelete);
        bool DeleteGroup(string groupName);
        bool RenameGroup(string oldName, string newName);
        List<BundleInformation> GetGroupedBundleInformationList(BundleInformation mainBundleInformation, bool ignoreVersion);
    }
}
