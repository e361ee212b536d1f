/*
 * Declares the administration REST operations, each under a URI named after its method, so
 * renaming one moves its URL. Reads and simple commands use GET, and any arguments travel in the
 * query string. Operations that take an object or a list use POST with a JSON body. Groups,
 * clients, patch and update lists, online checks, download progress and the start of distribution
 * and downloads are all reached here.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.Base.ServiceContracts
{
    /// <summary>
    /// The "Admin" endpoint of the administration host.
    /// </summary>
    [ServiceContract]
    public interface IUpdateServerAdministrationContract : IBaseServiceContract
    {
        [OperationContract]
        [WebGet(UriTemplate = nameof(GetLastSuccessfulDownloadTime), ResponseFormat = WebMessageFormat.Json)]
        DateTime GetLastSuccessfulDownloadTime();

        [OperationContract]
        [WebGet(UriTemplate = nameof(GetLastSuccessfulConnectTime), ResponseFormat = WebMessageFormat.Json)]
        DateTime GetLastSuccessfulConnectTime();

        [OperationContract]
        [WebGet(UriTemplate = nameof(GetAllClients), ResponseFormat = WebMessageFormat.Json)]
        ClientInformation[] GetAllClients();

        [OperationContract]
        [WebGet(UriTemplate = nameof(GetAllGroupsWithClients), ResponseFormat = WebMessageFormat.Json)]
        GroupListInformation GetAllGroupsWithClients();

        /// <summary>
        /// The UriTemplate placeholder binds groupName from the query string, so callers must
        /// URL-encode it, for example a space as %20.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(GroupExists) + "?groupName={groupName}", ResponseFormat = WebMessageFormat.Json)]
        bool GroupExists(string groupName);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(AddOrUpdateGroup), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool AddOrUpdateGroup(GroupInformation updatedOrNewGroup);

        /// <summary>
        /// The body is a JSON array of strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(DeleteFollowingClients), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool DeleteFollowingClients(List<string> clientsToDelete);

        /// <summary>
        /// Changes state, yet is declared as a GET with the name taken from the query string.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(DeleteGroup) + "?groupName={groupName}", ResponseFormat = WebMessageFormat.Json)]
        bool DeleteGroup(string groupName);

        /// <summary>
        /// Both names come from the query string: RenameGroup?oldName=a&amp;newName=b binds oldName
        /// to "a" and newName to "b".
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(RenameGroup) + "?oldName={oldName}&newName={newName}", ResponseFormat = WebMessageFormat.Json)]
        bool RenameGroup(string oldName, string newName);

        /// <summary>
        /// Takes a whole UpdateListInformation, the same shape that GetUpdates returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(SetUpdateListInformation), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SetUpdateListInformation(UpdateListInformation updateListInformation);

        /// <summary>
        /// Takes a whole PatchListInformation, the same shape that GetPatches returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = nameof(SetPatchListInformation), RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SetPatchListInformation(PatchListInformation patchListInformation);

        /// <summary>
        /// Shares its name with the client contract's GetUpdates, but here it is a GET without
        /// client information, on the admin endpoint.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(GetUpdates), ResponseFormat = WebMessageFormat.Json)]
        UpdateListInformation GetUpdates();

        [OperationContract]
        [WebGet(UriTemplate = nameof(GetPatches), ResponseFormat = WebMessageFormat.Json)]
        PatchListInformation GetPatches();

        [OperationContract]
        [WebGet(UriTemplate = nameof(CheckForPatchesOnline), ResponseFormat = WebMessageFormat.Json)]
        bool CheckForPatchesOnline();

        [OperationContract]
        [WebGet(UriTemplate = nameof(CheckForUpdatesOnline), ResponseFormat = WebMessageFormat.Json)]
        bool CheckForUpdatesOnline();

        /// <summary>
        /// Returns the DownloadProgress for patches; GetUpdateDownloadProgress returns the same
        /// shape for updates.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(GetPatchDownloadProgress), ResponseFormat = WebMessageFormat.Json)]
        DownloadProgress GetPatchDownloadProgress();

        [OperationContract]
        [WebGet(UriTemplate = nameof(GetUpdateDownloadProgress), ResponseFormat = WebMessageFormat.Json)]
        DownloadProgress GetUpdateDownloadProgress();

        [OperationContract]
        [WebGet(UriTemplate = nameof(StartDistributingPatchesAndUpdate), ResponseFormat = WebMessageFormat.Json)]
        bool StartDistributingPatchesAndUpdate();

        [OperationContract]
        [WebGet(UriTemplate = nameof(UpdateOrPatchesReadyForDistribution), ResponseFormat = WebMessageFormat.Json)]
        bool UpdateOrPatchesReadyForDistribution();

        /// <summary>
        /// Has no result; the two download-progress operations report on downloads.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = nameof(StartDownloadOfUpdatesOrPatches), ResponseFormat = WebMessageFormat.Json)]
        void StartDownloadOfUpdatesOrPatches();
    }
}
